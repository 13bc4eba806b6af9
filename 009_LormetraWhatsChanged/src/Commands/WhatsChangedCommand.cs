using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Lormetra.WhatsChanged.Core;
using Lormetra.WhatsChanged.Core.Localization;
using Lormetra.WhatsChanged.Core.Models;
using Lormetra.WhatsChanged.Infrastructure;
using Lormetra.WhatsChanged.Reporting;
using Lormetra.WhatsChanged.Revit.Services;

using Nice3point.Revit.Toolkit.External;

namespace Lormetra.WhatsChanged.Commands
{
    /// <summary>
    /// Captures the active model and compares it with the stored baseline: the first run stores the
    /// baseline; later runs write the PDF report of the changes and offer to accept them as the new
    /// baseline.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public sealed class WhatsChangedCommand : ExternalCommand
    {
        public override void Execute()
        {
            Document? document = Application.ActiveUIDocument?.Document;
            // Without an active document nothing is captured or stored.
            if (document is null)
            {
                Result = Result.Cancelled;
                return;
            }

            var settings = new UserSettingsStore();
            IPluginStrings strings = new LocalizationService(settings).Current;
            var context = new WorksharingModelContext(new WorksetVisibilityService());
            context.Update(document);
            IReadOnlyList<DocumentCapture> captures = [new DocumentCaptureService().CaptureHost(document, context.Current)];

            var store = new SqliteBaselineStore();
            string database = store.GetDatabasePath(document.PathName, context.Current.ProjectGuid);
            // The store must be initialized before any query. Each call is waited on
            // synchronously, so all work finishes inside Execute.
            store.InitializeAsync(database).GetAwaiter().GetResult();
            // Read before Compare, which needs to know whether a baseline exists.
            bool firstRun = !store.HasBaselineAsync(database).GetAwaiter().GetResult();
            PendingDiff diff = new DiffEngine(new FingerprintService()).Compare(
                captures,
                store.LoadBaselineAsync(database).GetAwaiter().GetResult(),
                store.LoadDocumentFingerprintsAsync(database).GetAwaiter().GetResult(),
                firstRun,
                null,
                settings.Load().MovementToleranceMm,
                store.LoadDocumentNamesAsync(database).GetAwaiter().GetResult());

            var (total, added, modified, deleted, linkReplaced) = ChangeSummaryBuilder.CountChanges(diff.Changes);
            // Added to every message below, so each outcome lists the workset names the visibility
            // service reports as closed.
            string worksetWarning = context.WorksetVisibility.HasClosedWorksets
                ? "\n\n" + strings.WorksetWarningWithNames(string.Join(", ", context.WorksetVisibility.ClosedWorksetNames))
                : string.Empty;
            // Outcomes other than these two fall through to the report and the confirmation
            // dialog.
            switch (EmptyStateResolver.Resolve(diff, total, total))
            {
                case EmptyStateKind.BaselineReady:
                    // The first run stores the captures as the baseline without writing a report.
                    store.ReplaceBaselineAsync(database, captures).GetAwaiter().GetResult();
                    TaskDialog.Show(strings.AboutProductName, strings.StatusBaselineEstablished + "\n\n" + strings.EmptyStateBaselineMessage + worksetWarning);
                    return;
                case EmptyStateKind.NoChanges:
                    // With no changes the stored baseline is left as it is.
                    TaskDialog.Show(strings.AboutProductName, strings.EmptyStateNoChangesTitle + "\n\n" + strings.EmptyStateNoChangesMessage + worksetWarning);
                    return;
            }

            // The report is written before the user is asked, so it exists even if the baseline is
            // not replaced.
            string reportPath = WriteReport(document, store, database, diff, strings);
            var dialog = new TaskDialog(strings.AboutProductName)
            {
                MainInstruction = strings.ToastChangesDetected(total),
                MainContent = strings.FormatToastChangesSummary(added, modified, deleted, linkReplaced, total)
                              + "\n" + strings.StatusReportSaved(reportPath) + worksetWarning
                              + "\n\n" + strings.ConfirmUpdateBaselineMessage,
                CommonButtons = TaskDialogCommonButtons.Cancel
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, strings.ConfirmButtonProceed);
            // Cancel or closing the dialog keeps the old baseline, so the same changes are
            // reported again on the next run.
            if (dialog.Show() == TaskDialogResult.CommandLink1)
            {
                store.ReplaceBaselineAsync(database, captures).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Writes the report beside the model; a model on a network share or not saved yet gets it
        /// in the baseline database's local folder.
        /// </summary>
        private static string WriteReport(Document document, SqliteBaselineStore store, string database, PendingDiff diff, IPluginStrings strings)
        {
            string? folder = Path.GetDirectoryName(document.PathName);
            // A null folder, or one ReportFileName does not allow, falls back to the folder of the
            // baseline database.
            if (folder is null || !ReportFileName.IsAllowedFolder(folder))
            {
                folder = Path.GetDirectoryName(database)!;
            }

            // One row per change, so ExportedCount equals the number of changes in the diff.
            var rows = diff.Changes.Select(change => new ChangeReportRow
            {
                Document = change.DocumentName,
                ChangeType = ChangeDisplayFormatter.FormatChangeType(change, strings),
                Category = change.Category,
                Element = (change.ElementName + " " + ChangeDisplayFormatter.FormatElementId(change, strings)).Trim(),
                Description = ChangeDisplayFormatter.FormatDescription(change, strings),
                Details = ChangeDisplayFormatter.FormatChangeDetails(change, strings)
            }).ToList();
            var report = new ChangeReport
            {
                ProjectName = document.Title,
                ChangesDetectedAt = diff.CreatedAt.ToLocalTime(),
                BaselineAcceptedAt = store.GetLatestBaselineAcceptedAtAsync(database).GetAwaiter().GetResult()?.ToLocalTime(),
                GeneratedAt = DateTime.Now,
                ScanScope = strings.ReportScopeFull,
                ExportedCount = rows.Count,
                TotalCount = diff.TotalCount,
                Rows = rows
            };

            // File.Exists is passed so Build can test candidate names against the disk.
            string path = ReportFileName.Build(folder, document.Title, "pdf", DateTime.Now, File.Exists);
            // File.Create replaces an existing file. The stream is closed before the path is
            // returned, so the PDF is complete.
            using (var stream = File.Create(path))
            {
                new PdfChangeReportExporter().Export(report, stream, strings);
            }

            return path;
        }
    }
}
