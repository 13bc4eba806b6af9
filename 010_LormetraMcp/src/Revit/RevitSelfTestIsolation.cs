/*
 * Lets self-tests change a Revit document without keeping the changes. CannotRun returns the
 * refusal text for documents that are not self-test copies, or null when the document is one. Run
 * wraps a scenario body in a transaction group that is rolled back afterwards.
 */
using System;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Testing;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    internal sealed class RevitSelfTestIsolation : ISelfTestIsolation
    {
        private const string GroupName = "Lormetra self-test";

        public string CannotRun(McpToolContext context, string document)
        {
            return SelfTestDocuments.Refusal(Revit(context).GetDocument(document));
        }

        public void Run(SelfTestContext context, Action body)
        {
            using (var group = new TransactionGroup(Revit(context.ToolContext).GetDocument(context.Document), GroupName))
            {
                if (group.Start() != TransactionStatus.Started)
                    throw new InvalidOperationException("Could not start a transaction group for the scenario.");
                try
                {
                    body();
                }
                finally
                {
                    // Nothing here ends the group, so it is rolled back on every run, whether the
                    // body returns or throws.
                    if (group.HasStarted() && !group.HasEnded()) group.RollBack();
                }
            }
        }

        private static RevitToolContext Revit(McpToolContext context)
        {
            // Any other tool context is rejected, so both methods work only inside Revit.
            return (context as RevitToolContext)
                ?? throw new InvalidOperationException("Self-tests run only inside Revit.");
        }
    }
}
