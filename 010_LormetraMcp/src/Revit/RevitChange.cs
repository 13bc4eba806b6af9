/*
 * Runs a model change as one undo step and reports Revit's failures for it. Run subscribes a
 * FailuresProcessing handler for the length of the call. RunInGroup then executes the change
 * inside a transaction group that is assimilated into one undo entry, or rolled back for a dry
 * run. Collect records each warning and deletes it, and records each error and turns it into a
 * rollback.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    public static class RevitChange
    {
        public static T Run<T>(Document document, string undoName, bool dryRun, Func<T> change)
        {
            return Run(document, undoName, dryRun, change, new ChangeReport());
        }

        public static T Run<T>(Document document, string undoName, bool dryRun, Func<T> change, ChangeReport report)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (change == null) throw new ArgumentNullException(nameof(change));
            if (report == null) throw new ArgumentNullException(nameof(report));
            if (dryRun && document.IsWorkshared)
                report.WorksharingNote = "Workshared model: Revit checks out the inspected elements during a dry run, and they stay checked out until the user synchronizes.";
            var application = document.Application;
            EventHandler<FailuresProcessingEventArgs> capture = (_, e) => Collect(document, report, e);
            application.FailuresProcessing += capture;
            try
            {
                return RunInGroup(document, undoName, dryRun, change);
            }
            finally
            {
                // Removed in finally, so the handler does not outlive the call, even when the
                // change throws.
                application.FailuresProcessing -= capture;
            }
        }

        private static T RunInGroup<T>(Document document, string undoName, bool dryRun, Func<T> change)
        {
            // A read-only document gets no group: the change runs directly, and dryRun has no
            // effect.
            if (document.IsReadOnly) return change();
            using (var group = new TransactionGroup(document, undoName))
            {
                if (group.Start() != TransactionStatus.Started)
                    throw new InvalidOperationException("Could not start a transaction group in document '" + document.Title + "'.");
                try
                {
                    T result = change();
                    // Assimilate merges the inner transactions into one undo entry named undoName.
                    if (dryRun) group.RollBack();
                    else group.Assimilate();
                    return result;
                }
                finally
                {
                    // The group is still open here only when change or Assimilate threw; it is
                    // rolled back and the exception continues.
                    if (group.HasStarted() && !group.HasEnded()) group.RollBack();
                }
            }
        }

        private static void Collect(Document document, ChangeReport report, FailuresProcessingEventArgs e)
        {
            try
            {
                var accessor = e.GetFailuresAccessor();
                // Revit also raises failures for other open documents in the session.
                if (accessor == null || !document.Equals(accessor.GetDocument())) return;
                bool unresolved = false;
                foreach (var failure in accessor.GetFailureMessages())
                {
                    if (failure.GetSeverity() == FailureSeverity.Warning)
                    {
                        report.AddWarning(failure.GetDescriptionText());
                        // Deleting a recorded warning keeps Revit from posting it to the user.
                        accessor.DeleteWarning(failure);
                    }
                    else
                    {
                        report.AddError(failure.GetDescriptionText());
                        unresolved = true;
                    }
                }
                // One error is enough to roll back the whole transaction; clearing after rollback
                // drops the messages instead of showing them.
                if (unresolved)
                {
                    var options = accessor.GetFailureHandlingOptions();
                    options.SetClearAfterRollback(true);
                    accessor.SetFailureHandlingOptions(options);
                    e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
                }
            }
            catch (Exception ex)
            {
                // A failure while reading is itself recorded as an error, so no exception leaves
                // the Revit event handler.
                report.AddError("Lormetra.Mcp could not read a Revit failure: " + ex.Message);
            }
        }
    }
}
