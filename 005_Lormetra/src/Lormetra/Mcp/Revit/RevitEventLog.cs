/*
 * Attach always builds an event ring and gives it back, but only when recording is enabled does it
 * create this log and an exception watch that writes into the same ring, and register both with
 * the host's lifecycle. The host's start callback subscribes the Revit handlers and then starts
 * the exception watch; the stop callback undoes this in reverse order. Each handler passes its
 * work to Watch under the event's name and adds one entry to the ring: a kind tag such as "dialog"
 * or "failure", plus a line of text. Subscribe and Unsubscribe share the _subscribed flag.
 */
using System;
using Autodesk.Revit.DB.Events;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Records the Revit events that explain a model reading intelligible: dialogs, rejected
    /// transactions and document activity.
    /// </summary>
    /// <remarks>
    /// Dialogs open nested message pumps that pause polled observations. Recording them as they
    /// happen answers "why is Revit not responding" and "why did that write fail" after the
    /// event rather than guessing now.
    ///
    /// With recording switched off the ring stays empty.
    /// </remarks>
    internal sealed partial class RevitEventLog
    {
        /// <summary>
        /// Limits how many failure lines one FailuresProcessing call may add. For example, a
        /// transaction with 25 failure messages records 10 lines and then one line saying "...and
        /// 15 more".
        /// </summary>
        internal const int MaxFailuresPerTransaction = 10;

        /// <summary>
        /// The single ring that the handlers and the exception log both write into, and that Attach
        /// returns.
        /// </summary>
        private readonly EventRing _ring;
        private readonly Autodesk.Revit.UI.UIControlledApplication _application;
        /// <summary>
        /// True between Subscribe and Unsubscribe; both methods check it before they change
        /// anything.
        /// </summary>
        private bool _subscribed;

        private RevitEventLog(EventRing ring, Autodesk.Revit.UI.UIControlledApplication application)
        {
            _ring = ring;
            _application = application;
        }

        public EventRing Ring
        {
            get { return _ring; }
        }

        /// <summary>
        /// Starts recording with the host and returns the ring every event is written to.
        /// </summary>
        public static EventRing Attach(McpHost host, Autodesk.Revit.UI.UIControlledApplication application,
            bool enabled)
        {
            // The ring is created even when recording is disabled, so the caller always gets a
            // ring it can read. It is given a local-time clock.
            var ring = new EventRing(() => DateTimeOffset.Now, 500);
            if (enabled)
            {
                var log = new RevitEventLog(ring, application);
                // The exception log writes into the same ring as the Revit events, so both kinds
                // of entry can be read from one place.
                var exceptions = new ExceptionWatch(
                    new ExceptionLog(ring, () => DateTimeOffset.Now, 200, 500), ring, "Lormetra.");
                // The first delegate runs when the host starts and the second when it stops. Stop
                // shuts down the exception watch before it removes the Revit handlers, the reverse
                // of the start order.
                host.AddLifecycle(() =>
                {
                    log.Subscribe();
                    exceptions.Start();
                }, () =>
                {
                    exceptions.Stop();
                    log.Unsubscribe();
                });
            }
            return ring;
        }

        private void Subscribe()
        {
            // Without this guard, a second start would add each handler again, and every event
            // would then be recorded twice.
            if (_subscribed) return;
            _subscribed = true;
            _application.DialogBoxShowing += OnDialogBoxShowing;
            // The document and failure events are raised by the ControlledApplication, while
            // DialogBoxShowing is raised by the UI application itself.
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
            // Lets stop run safely when Subscribe never ran, and keeps the flag in step with the
            // handlers.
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

        private void OnDialogBoxShowing(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs e)
        {
            Watch("DialogBoxShowing", () =>
            {
                // The specific dialog kinds are tried in order and the first match returns. Any
                // other dialog is recorded by its event-args type name alone.
                var task = e as Autodesk.Revit.UI.Events.TaskDialogShowingEventArgs;
                if (task != null)
                {
                    _ring.Add("dialog", "TaskDialog " + task.DialogId + ": " + task.Message);
                    return;
                }

                var message = e as Autodesk.Revit.UI.Events.MessageBoxShowingEventArgs;
                if (message != null)
                {
                    _ring.Add("dialog", string.Format("MessageBox {0}: {1}", message.DialogType, message.Message));
                    return;
                }

                _ring.Add("dialog", e.GetType().Name ?? "");
            });
        }

        private void OnFailuresProcessing(object sender, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs e)
        {
            Watch("FailuresProcessing", () =>
            {
                // The accessor supplies both the name of the committing transaction and the list
                // of failure messages.
                var accessor = e.GetFailuresAccessor();
                var transaction = accessor.GetTransactionName();

                // Revit reports every failure it found in the committing transaction. Warnings
                // are routine (join conflicts, out-of-view elements); the errors and the delete
                // errors decide whether the edit survived.
                var messages = accessor.GetFailureMessages();
                var recorded = 0;
                foreach (Autodesk.Revit.DB.FailureMessageAccessor failure in messages)
                {
                    // The cap is checked before a line is written. With 12 messages, 10 lines are
                    // written and then "...and 2 more", because messages.Count is 12 and recorded
                    // is 10.
                    if (recorded == MaxFailuresPerTransaction)
                    {
                        _ring.Add("failure", string.Format(
                            "...and {0} more in '{1}'", messages.Count - recorded, transaction));
                        break;
                    }

                    // Counts the failing elements together with the additional elements. The ids
                    // themselves are not recorded.
                    var elements = failure.GetFailingElementIds().Count + failure.GetAdditionalElementIds().Count;
                    _ring.Add("failure", string.Format(
                        "{0} in '{1}': {2} (elements: {3})",
                        failure.GetSeverity(), transaction, failure.GetDescriptionText(), elements));
                    recorded++;
                }
            });
        }

        /// <summary>
        /// Each entry gives the document's description followed by the event's status in
        /// parentheses.
        /// </summary>
        private void OnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
            Watch("DocumentOpened", () =>
                _ring.Add("documentOpened", string.Format(
                    "{0} ({1})", Describe(e.Document), e.Status)));
        }

        private void OnDocumentCreated(object sender, Autodesk.Revit.DB.Events.DocumentCreatedEventArgs e)
        {
            Watch("DocumentCreated", () =>
                _ring.Add("documentCreated", string.Format(
                    "{0} ({1})", Describe(e.Document), e.Status)));
        }

        private void OnDocumentSaved(object sender, Autodesk.Revit.DB.Events.DocumentSavedEventArgs e)
        {
            Watch("DocumentSaved", () =>
                _ring.Add("documentSaved", string.Format(
                    "{0} ({1})", Describe(e.Document), e.Status)));
        }

        private void OnDocumentSavedAs(object sender, Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs e)
        {
            // Uses the same "documentSaved" kind as an ordinary save. Only the "saved as" text
            // tells the two apart.
            Watch("DocumentSavedAs", () =>
                _ring.Add("documentSaved", string.Format(
                    "{0} saved as ({1})", Describe(e.Document), e.Status)));
        }

        private void OnDocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
        {
            Watch("DocumentClosing", () =>
                _ring.Add("documentClosing", Describe(e.Document)));
        }

        private void OnDocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
        {
            // DocumentClosedEventArgs carries only a document id, so Describe cannot be used here.
            Watch("DocumentClosed", () =>
                _ring.Add("documentClosed", string.Format(
                    "document id {0} ({1})", e.DocumentId, e.Status)));
        }

        /// <summary>
        /// Prefers the file name taken from the path. It falls back to the document title when that
        /// name is empty, as for an unsaved document, and marks linked documents with " (link)".
        /// </summary>
        private static string Describe(Autodesk.Revit.DB.Document document)
        {
            var name = EventText.FileName(document.PathName);
            if (name.Length == 0) name = document.Title;
            return document.IsLinked ? name + " (link)" : name;
        }
    }
}
