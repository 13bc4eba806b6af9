/*
 * Records the changes Revit reports for one document while the watch is alive, then summarizes
 * them. The constructor notes whether the document was already modified and subscribes; each
 * DocumentChanged event for that document feeds its outcome, transaction names and element ids
 * into a change log. Result combines that log with the earlier and current modified state, and
 * Dispose unsubscribes.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    internal sealed class ModelWatch : IDisposable
    {
        private readonly ModelChangeLog _log = new ModelChangeLog();
        private readonly Document _document;
        private readonly bool _modifiedBefore;
        private bool _disposed;

        public ModelWatch(Document document)
        {
            _document = document;
            // Read before subscribing: Revit raises DocumentChanged on commit.
            _modifiedBefore = document.IsModified;
            document.Application.DocumentChanged += OnChanged;
        }

        public ModelWatchResult Result()
        {
            // Can be called before or after Dispose; changes made after Dispose are not recorded.
            return _log.Result(_modifiedBefore, _document.IsModified);
        }

        public void Dispose()
        {
            // A second Dispose returns early, so the handler is removed only once.
            if (_disposed) return;
            _disposed = true;
            _document.Application.DocumentChanged -= OnChanged;
        }

        private static TransactionOutcome Outcome(UndoOperation operation)
        {
            switch (operation)
            {
                case UndoOperation.TransactionRolledBack: return TransactionOutcome.RolledBack;
                case UndoOperation.TransactionGroupRolledBack: return TransactionOutcome.GroupRolledBack;
                case UndoOperation.TransactionUndone: return TransactionOutcome.Undone;
                case UndoOperation.TransactionRedone: return TransactionOutcome.Redone;
                // Any operation not listed, including an ordinary commit, counts as Committed.
                default: return TransactionOutcome.Committed;
            }
        }

        private void OnChanged(object sender, DocumentChangedEventArgs e)
        {
            // DocumentChanged is application-wide, so events from other documents are ignored.
            if (!_document.Equals(e.GetDocument())) return;
            var ids = e.GetAddedElementIds()
                .Concat(e.GetModifiedElementIds())
                .Concat(e.GetDeletedElementIds())
                .Select(RevitIds.ToLong);
            _log.Record(Outcome(e.Operation), e.GetTransactionNames(), ids);
        }
    }
}
