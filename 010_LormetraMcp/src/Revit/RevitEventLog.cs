/*
 * Keeps a diagnostic trail of Revit activity in an event ring: dialogs being shown, failures per
 * transaction, and documents opened, created, saved and closed. Attach builds the ring whether or
 * not logging is enabled. Only when it is enabled does Attach add a host lifecycle that subscribes
 * these handlers and starts an exception watch on host start, and stops both in reverse order on
 * host stop. Every handler goes through Watch, so an error while reading event data becomes a
 * logError entry instead of an exception inside Revit.
 */
using System;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    internal sealed class RevitEventLog
    {
        /// <summary>
        /// Caps the detail per event: with 13 failures, 10 are written, followed by one line
        /// "...and 3 more".
        /// </summary>
        internal const int MaxFailuresPerTransaction = 10;

        public EventRing Ring => _ring;

        private readonly EventRing _ring;
        private readonly Autodesk.Revit.UI.UIControlledApplication _application;
        private bool _subscribed;

        private RevitEventLog(EventRing ring, Autodesk.Revit.UI.UIControlledApplication application)
        {
            _ring = ring;
            _application = application;
        }

        public static EventRing Attach(McpHost host, Autodesk.Revit.UI.UIControlledApplication application, bool enabled)
        {
            // A disabled log still returns this empty ring, so callers can read it either way.
            var ring = new EventRing(() => DateTimeOffset.Now, EventRing.DefaultCapacity);
            if (enabled)
            {
                var log = new RevitEventLog(ring, application);
                var exceptions = new ExceptionWatch(new ExceptionLog(ring, () => DateTimeOffset.Now, 200, 500), ring, "Lormetra.");
                // Stop undoes start in reverse: the exception watch stops before the Revit
                // handlers are removed.
                host.AddLifecycle(() => { log.Subscribe(); exceptions.Start(); }, () => { exceptions.Stop(); log.Unsubscribe(); });
            }
            return ring;
        }

        private void Subscribe()
        {
            // The flag makes repeated Subscribe or Unsubscribe calls harmless, keeping each
            // handler attached at most once.
            if (_subscribed) return;
            _subscribed = true;
            _application.DialogBoxShowing += OnDialogBoxShowing;
            var controlled = _application.ControlledApplication;
            controlled.FailuresProcessing += OnFailuresProcessing;
            controlled.DocumentOpened += OnDocumentOpened;
            controlled.DocumentCreated += OnDocumentCreated;
            controlled.DocumentSaved += OnDocumentSaved;
            controlled.DocumentSavedAs += OnDocumentSavedAs;
            controlled.DocumentClosing += OnDocumentClosing;
            controlled.DocumentClosed += OnDocumentClosed;
        }

        private void Unsubscribe()
        {
            if (!_subscribed) return;
            _subscribed = false;
            _application.DialogBoxShowing -= OnDialogBoxShowing;
            var controlled = _application.ControlledApplication;
            controlled.FailuresProcessing -= OnFailuresProcessing;
            controlled.DocumentOpened -= OnDocumentOpened;
            controlled.DocumentCreated -= OnDocumentCreated;
            controlled.DocumentSaved -= OnDocumentSaved;
            controlled.DocumentSavedAs -= OnDocumentSavedAs;
            controlled.DocumentClosing -= OnDocumentClosing;
            controlled.DocumentClosed -= OnDocumentClosed;
        }

        private void Watch(string what, Action read)
        {
            try { read(); }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                _ring.Add("logError", what + ": " + e.GetType().Name + ": " + e.Message);
            }
        }

        private void OnDialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            Watch("DialogBoxShowing", () =>
            {
                // Task dialogs are logged with their dialog id, message boxes with their type, and
                // any other dialog only by its event type name.
                if (e is TaskDialogShowingEventArgs task)
                    _ring.Add("dialog", "TaskDialog " + task.DialogId + ": " + task.Message);
                else if (e is MessageBoxShowingEventArgs message)
                    _ring.Add("dialog", "MessageBox " + message.DialogType + ": " + message.Message);
                else
                    _ring.Add("dialog", e.GetType().Name ?? "");
            });
        }

        private void OnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            Watch("FailuresProcessing", () =>
            {
                var accessor = e.GetFailuresAccessor();
                string transaction = accessor.GetTransactionName();
                var failures = accessor.GetFailureMessages();
                int shown = 0;
                foreach (var failure in failures)
                {
                    // Checked before writing, so the overflow line takes the place of the eleventh
                    // entry and the loop stops.
                    if (shown == MaxFailuresPerTransaction)
                    {
                        _ring.Add("failure", "...and " + (failures.Count - shown) + " more in '" + transaction + "'");
                        break;
                    }
                    // Counts both failing and additional element ids; only the number is logged,
                    // not the ids.
                    int elements = failure.GetFailingElementIds().Count + failure.GetAdditionalElementIds().Count;
                    _ring.Add("failure", failure.GetSeverity() + " in '" + transaction + "': "
                        + failure.GetDescriptionText() + " (elements: " + elements + ")");
                    shown++;
                }
            });
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            Watch("DocumentOpened", () => _ring.Add("documentOpened", Describe(e.Document) + " (" + e.Status + ")"));
        }

        private void OnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            Watch("DocumentCreated", () => _ring.Add("documentCreated", Describe(e.Document) + " (" + e.Status + ")"));
        }

        private void OnDocumentSaved(object sender, DocumentSavedEventArgs e)
        {
            Watch("DocumentSaved", () => _ring.Add("documentSaved", Describe(e.Document) + " (" + e.Status + ")"));
        }

        private void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            // Logged under the same kind as a plain save and told apart by the "saved as" text.
            Watch("DocumentSavedAs", () => _ring.Add("documentSaved", Describe(e.Document) + " saved as (" + e.Status + ")"));
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            Watch("DocumentClosing", () => _ring.Add("documentClosing", Describe(e.Document)));
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // Uses the document id, as this event carries no document.
            Watch("DocumentClosed", () => _ring.Add("documentClosed", "document id " + e.DocumentId + " (" + e.Status + ")"));
        }

        private static string Describe(Autodesk.Revit.DB.Document document)
        {
            // An unsaved document has no file name, so its title is used; a linked document gets a
            // " (link)" suffix.
            string name = EventText.FileName(document.PathName);
            if (name.Length == 0) name = document.Title;
            return document.IsLinked ? name + " (link)" : name;
        }
    }
}
