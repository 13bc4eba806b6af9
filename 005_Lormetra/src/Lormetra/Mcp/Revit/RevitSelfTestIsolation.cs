/*
 * CannotRun finds the target document and returns SelfTestDocuments' refusal text, which is null
 * when a scenario may change that document. Run places the scenario body inside a transaction
 * group and rolls the group back in a finally block, so whatever the body commits inside the group
 * is undone whether the body returns or throws.
 */
using System;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Tools;
using Lormetra.Mcp.Testing;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Revit's way of giving a scenario a document it can change: a transaction group, which
    /// Revit rolls back when it is disposed without being committed.
    /// </summary>
    internal sealed class RevitSelfTestIsolation : ISelfTestIsolation
    {
        private const string GroupName = "Lormetra self-test";

        public string CannotRun(McpToolContext context, string document)
        {
            var target = Revit(context).GetDocument(document);
            return SelfTestDocuments.Refusal(target);
        }

        public void Run(SelfTestContext context, Action body)
        {
            var document = Revit(context.ToolContext).GetDocument(context.Document);
            using (var group = new TransactionGroup(document, GroupName))
            {
                // If the group cannot start, the scenario body never runs.
                if (group.Start() != TransactionStatus.Started)
                    throw new InvalidOperationException("Could not start a transaction group for the scenario.");

                try
                {
                    body();
                }
                finally
                {
                    // Rolls back only a group that is still open; a group the body has already
                    // ended is left alone.
                    if (group.HasStarted() && !group.HasEnded())
                        group.RollBack();
                }
            }
        }

        private static RevitToolContext Revit(McpToolContext context)
        {
            // A context that is not Revit's is refused, so these methods fail clearly outside
            // Revit.
            return context as RevitToolContext
                ?? throw new InvalidOperationException("Self-tests run only inside Revit.");
        }
    }
}
