/*
 * Runs queued MCP jobs on the Revit API thread. RequestRun raises an external event from any
 * thread, and Revit later calls Execute, which hands the queue a tool context for the current
 * application.
 */
using System;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Hosting;

namespace Lormetra.Mcp.Revit
{
    internal sealed class RevitDispatcher : IMcpDispatcher, IExternalEventHandler
    {
        private readonly string _name;
        private readonly ExternalEvent _event;
        private McpJobQueue _queue;

        public RevitDispatcher(string pluginId)
        {
            _name = "Lormetra.Mcp " + pluginId;
            _event = ExternalEvent.Create(this);
        }

        public void Attach(McpJobQueue queue) { _queue = queue; }

        public void RequestRun()
        {
            var result = _event.Raise();
            // Accepted and Pending both count as success; only Denied and TimedOut throw.
            if (result == ExternalEventRequest.Denied || result == ExternalEventRequest.TimedOut)
                throw new InvalidOperationException("Revit did not accept the external event: " + result);
        }

        public void Execute(UIApplication app)
        {
            // Before Attach there is no queue, and a raised event does nothing.
            _queue?.RunPending(new RevitToolContext(app));
        }

        public string GetName() { return _name; }
    }
}
