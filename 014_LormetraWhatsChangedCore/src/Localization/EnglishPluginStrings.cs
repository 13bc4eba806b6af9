/*
 * Supplies every English user-interface text of the plugin as read-only properties and small
 * formatting methods of IPluginStrings. Most members return fixed literals. A few reuse another
 * member's value. The methods build text from counts, distances, parameter values, file sizes and
 * dates using string interpolation or concatenation. Numbers in interpolated text are formatted
 * with the current culture, so decimal separators follow the thread's culture. The class has no
 * fields, so one instance can be shared; LocalizationService keeps one and returns it from Current
 * for any language other than Russian.
 */
using System.Collections.Generic;

namespace Lormetra.WhatsChanged.Core.Localization
{
    /// Строковые ресурсы плагина на английском языке.
    public sealed class EnglishPluginStrings : IPluginStrings
    {
        /// <summary>
        /// Header, focus hint and banner are plain literals; the banner's wording about showing
        /// only the latest link scan is display text and controls nothing by itself.
        /// </summary>
        public string HeaderText => "Review model changes since your last reference point";
        public string FocusHintText => "Click a row to locate the element on view. Main project elements are highlighted with color.";
        public string BannerText => "Changes found. Only the latest link scan is shown.";
        /// <summary>
        /// The button label reappears inside the worksharing banner and user guide texts as
        /// separate literals, so renaming it here leaves those texts unchanged.
        /// </summary>
        public string ScanMainFileButton => "Scan main file";
        public string ScanMainFileTooltip => "Rescan the main project file and all links, refresh the full list, and update highlight colors on the active view.";
        public string FilterTooltip => "Filter by element, category, description";
        public string FilterPlaceholder => "Search by element, category, ID...";
        public string ExportReportButton => "Export (Excel, PDF)";
        public string ExportReportTooltip => "Save a report for the current filter (Excel, PDF)";
        /// <summary>
        /// Returns ExportReportButton rather than its own literal, so both keys always show the
        /// same label and editing ExportReportButton changes both.
        /// </summary>
        public string ExportToExcelButton => ExportReportButton;
        /// <summary>
        /// Same aliasing as the button above: the Excel tooltip is whatever ExportReportTooltip
        /// returns.
        /// </summary>
        public string ExportToExcelTooltip => ExportReportTooltip;
        public string RemoveFocusButton => "Remove focus effect";
        /// <summary>
        /// The tooltip separates two effects: this button only clears neighbor dimming, while
        /// change colors are cleared by the mark-as-reviewed action.
        /// </summary>
        public string RemoveFocusTooltip => "Remove neighbor dimming from the active view. Change highlight colors stay until changes are marked as reviewed.";
        public string ConfirmAndClearButton => "Mark as reviewed";
        public string ConfirmAndClearTooltip => "Mark all detected changes as reviewed, clear highlights, and set current model state as your new reference point.";
        public string AlwaysOpenIn3D => "Always open in 3D";
        public string AlwaysOpenIn3DTooltip => "Skip the navigation prompt and open the Lormetra.WhatsChanged 3D view for each selected change.";
        /// <summary>
        /// The label text in parentheses is quoted verbatim in UserGuideContent, so both must be
        /// edited together.
        /// </summary>
        public string ColorHostChangesOnViewLabel => "Color changes on view (main file only)";
        public string ColorHostChangesOnViewTooltip => "Added and modified main-file elements are colored on the active view. Links — table row colors and click-to-zoom only.";
        public string HideDerivativePropertiesLabel => "Hide secondary properties (area, volume...)";
        public string HideDerivativePropertiesTooltip => "Hides auto-computed physical and geometric properties (volume, area, weight, length) when type or geometry changes.";
        public string SecondaryPropertiesTooltipHeader => "Computed properties:";
        public string ColumnDocument => "Document";
        public string ColumnChange => "Change";
        public string ColumnCategory => "Category";
        public string ColumnElement => "Element";
        public string ColumnDescription => "Description";
        public string ColumnDetails => "Details";
        /// <summary>
        /// Entries for the "everything" choice of the change-type and document filters.
        /// </summary>
        public string FilterAll => "All changes";
        public string FilterAllDocuments => "All documents";
        /// <summary>
        /// Display names of the four change kinds; the same counts reappear in the chip labels
        /// further down, where the link-replaced kind is shortened to "Links".
        /// </summary>
        public string ChangeTypeAdded => "Added";
        public string ChangeTypeDeleted => "Deleted";
        public string ChangeTypeModified => "Modified";
        public string ChangeTypeLinkReplaced => "Link replaced";
        /// <summary>
        /// Short tag names for the kinds of modification that can be attached to a change.
        /// </summary>
        public string TagLocation => "Location";
        public string TagDimensions => "Dimensions";
        public string TagGeometry => "Geometry";
        public string TagType => "Type";
        public string TagLevel => "Level";
        public string TagPhase => "Phase";
        public string TagParameters => "Parameters";
        /// <summary>
        /// Description texts; several match Details texts below word for word but are separate
        /// literals and change independently.
        /// </summary>
        public string DescriptionElementAdded => "Element added";
        public string DescriptionElementRemoved => "Element removed";
        public string DescriptionLocationChanged => "Location changed";
        public string DescriptionDimensionsChanged => "Dimensions changed";
        public string DescriptionGeometryChanged => "Geometry changed";
        public string DescriptionTypeChanged => "Type changed";
        public string DescriptionLevelChanged => "Level changed";
        public string DescriptionPhaseChanged => "Phase changed";
        public string DescriptionParametersChanged => "Parameters changed";
        public string DescriptionModified => "Modified";
        /// <summary>
        /// Same wording as DetailsLinkFileReplaced, kept as a separate literal.
        /// </summary>
        public string DescriptionLinkFileReplaced => "Link file replaced";
        public string DescriptionDocumentUnavailable => "Document or link unavailable";
        /// <summary>
        /// Details texts used where no more specific detail is formatted.
        /// </summary>
        public string DetailsNewElement => "New element";
        public string DetailsElementRemoved => "Element removed";
        public string DetailsDimensionsChanged => "Dimensions changed";
        public string DetailsGeometryChanged => "Geometry changed";
        public string DetailsLocationChanged => "Location changed";
        public string DetailsParametersChanged => "Parameters changed";
        /// <summary>
        /// The distance is an int, so it prints without decimals: 125 gives "Moved: 125 mm".
        /// </summary>
        public string DetailsMoved(int distanceMm) => $"Moved: {distanceMm} mm";
        /// <summary>
        /// Each component is rounded to one decimal by the "0.0" format: dx 12.345, dy -3, dz 0
        /// give "ΔX 12.3 mm, ΔY -3.0 mm, ΔZ 0.0 mm" (with a comma separator under cultures that use
        /// one).
        /// </summary>
        public string DetailsDelta(double dx, double dy, double dz) => $"ΔX {dx:0.0} mm, ΔY {dy:0.0} mm, ΔZ {dz:0.0} mm";
        /// <summary>
        /// Built by concatenation, so a null value becomes an empty string: old null and new "W1"
        /// give "Type:  → W1".
        /// </summary>
        public string DetailsTypeChange(string oldValue, string newValue) => "Type: " + oldValue + " → " + newValue;
        /// <summary>
        /// Single-value form for when only one type is known; level and phase below follow the same
        /// pair pattern.
        /// </summary>
        public string DetailsTypeSingle(string type) => "Type: " + type;
        public string DetailsLevelChange(string oldValue, string newValue) => "Level: " + oldValue + " → " + newValue;
        public string DetailsLevelSingle(string level) => "Level: " + level;
        public string DetailsPhaseChange(string oldValue, string newValue) => "Phase: " + oldValue + " → " + newValue;
        public string DetailsPhaseSingle(string phase) => "Phase: " + phase;
        /// <summary>
        /// Parameter name and values are inserted as given; a null inside the interpolation also
        /// renders as empty.
        /// </summary>
        public string DetailsParameterChange(string parameterName, string oldValue, string newValue) => $"{parameterName}: {oldValue} → {newValue}";
        /// <summary>
        /// Three plain periods rather than an ellipsis character: count 4 gives "... and 4 more".
        /// </summary>
        public string DetailsAndMore(int count) => $"... and {count} more";
        public string DetailsLinkFileReplaced => "Link file replaced";
        /// <summary>
        /// Em dash placeholder shown in place of an empty value.
        /// </summary>
        public string DetailsEmptyValue => "—";
        /// <summary>
        /// Prefixes the given details text verbatim.
        /// </summary>
        public string DetailsDeletedLastKnown(string details) => "Last known: " + details;
        /// <summary>
        /// Variant of the prefix for an element whose document became unavailable.
        /// </summary>
        public string DetailsDeletedDocumentUnavailable(string details) => "Last known before document was unavailable: " + details;
        /// <summary>
        /// Every count is printed, zeros included, and showing/total are printed as passed without
        /// checking them against the sum: 2, 5, 1, 0, 4, 8 gives "Added 2 · Modified 5 · Deleted 1
        /// · Link replaced 0 | Showing 4 of 8".
        /// </summary>
        public string FormatChangesSummary(int added, int modified, int deleted, int linkReplaced, int showing, int total) => $"Added {added} · Modified {modified} · Deleted {deleted} · Link replaced {linkReplaced} | Showing {showing} of {total}";
        /// <summary>
        /// Builds the notification summary from only the positive counts, in the fixed order added,
        /// modified, deleted, link replaced; total is printed as passed and is not recomputed from
        /// the parts.
        /// </summary>
        public string FormatToastChangesSummary(int added, int modified, int deleted, int linkReplaced, int total)
        {
            var parts = new List<string>();
            // Zero or negative counts are skipped, so added 3, deleted 1 and total 4 give "4
            // changes — 3 added, 1 deleted".
            if (added > 0) parts.Add($"{added} added");
            if (modified > 0) parts.Add($"{modified} modified");
            if (deleted > 0) parts.Add($"{deleted} deleted");
            if (linkReplaced > 0) parts.Add($"{linkReplaced} link replaced");
            // When no count is positive the breakdown falls back to a literal: total 2 with all
            // counts zero gives "2 changes — no breakdown".
            string breakdown = parts.Count > 0 ? string.Join(", ", parts) : "no breakdown";
            return $"{total} changes — {breakdown}";
        }
        /// <summary>
        /// Empty-state title and message pairs for the list; each state's button label follows its
        /// message.
        /// </summary>
        public string EmptyStateBaselineTitle => "Reference point saved";
        public string EmptyStateBaselineMessage => "The model is remembered. Changes will appear after linked models or the main project file are updated.";
        public string EmptyStateNoChangesTitle => "No changes";
        /// <summary>
        /// The message names the rescan button by its text, which is repeated as a separate literal
        /// on the next line.
        /// </summary>
        public string EmptyStateNoChangesMessage => "Everything matches your last review. Press Rescan model to check again.";
        public string EmptyStateRescanModelButton => "Rescan model";
        public string EmptyStateFilterTitle => "No matching rows";
        public string EmptyStateFilterMessage => "Nothing matches the current filters or search text.";
        public string EmptyStateResetFiltersButton => "Reset filters";
        /// <summary>
        /// Same wording as AboutHowToUseButton, kept as a separate literal.
        /// </summary>
        public string UserGuideSubtitle => "How to use";
        /// <summary>
        /// Short status-bar messages for the accept, export and baseline actions.
        /// </summary>
        public string StatusNoPendingChanges => "No pending changes";
        public string StatusMarkingReviewed => "Marking as reviewed…";
        public string StatusChangesAccepted => "Marked as reviewed";
        public string StatusAcceptFailed => "Could not mark as reviewed — see log";
        public string StatusNoChangesToExport => "No changes to export";
        public string StatusNoRowsToExport => "No rows to export with the current filter";
        /// <summary>
        /// Same text as EmptyStateBaselineTitle but an independent literal.
        /// </summary>
        public string StatusBaselineEstablished => "Reference point saved";
        /// <summary>
        /// count 12 gives "12 changes — select a row to locate on the current view".
        /// </summary>
        public string StatusChangesSelectRow(int count) => $"{count} changes — select a row to locate on the current view";
        /// <summary>
        /// The path is appended verbatim after the prefix.
        /// </summary>
        public string StatusReportSaved(string path) => "Report saved: " + path;
        public string DefaultProjectName => "Project";
        /// <summary>
        /// Focus messages covering the cases where locating an element on a view does not succeed.
        /// </summary>
        public string FocusFailedSeeLog => "Focus failed — see log";
        public string FocusSelectSpecificRow => "Select a specific change row to focus.";
        public string FocusDeletedNotInModel => "Deleted elements are no longer in the model.";
        public string FocusDeletedSeeDetails => "See the Details column for last known level, type, and position from your reference point.";
        public string FocusNoActiveView => "No active view.";
        public string FocusStayedOnCurrentView => "Stayed on current view.";
        public string FocusCouldNotZoom => "Could not zoom to element on the current view.";
        public string FocusCouldNotDetermineBounds => "Could not determine element bounds for the 3D view.";
        public string FocusOpened3DCouldNotZoom => "Opened Lormetra.WhatsChanged 3D view but could not zoom to element.";
        /// <summary>
        /// Prompt text and button labels of the dialog that offers switching to the dedicated 3D
        /// view.
        /// </summary>
        public string FocusNavigationMessage => "This element cannot be shown on the current view. Open the Lormetra.WhatsChanged 3D view?";
        public string FocusNavigationOpen3D => "Open 3D view";
        public string FocusNavigationCancel => "Cancel";
        public string FocusNavigationWindowTitle => "Lormetra — Changes";
        public string ToastViewChanges => "View Changes";
        public string ToastAcceptChanges => "Mark as reviewed";
        public string ToastIgnore => "Ignore";
        /// <summary>
        /// The document name is placed in front as given: "Tower A" gives "Tower A updated".
        /// </summary>
        public string ToastDocumentUpdated(string documentName) => documentName + " updated";
        /// <summary>
        /// Toast headline; the count is inserted as passed.
        /// </summary>
        public string ToastChangesDetected(int count) => $"{count} changes detected";
        /// <summary>
        /// The embedded newline splits the ribbon label across two lines.
        /// </summary>
        public string RibbonButtonLabel => "Whats\nChanged";
        public string RibbonButtonTooltip => "View detected model changes";
        /// <summary>
        /// Labels written into exported report sheets.
        /// </summary>
        public string ReportSheetName => "Changes";
        public string ReportProject => "Project";
        public string ReportChangesDetected => "Changes detected";
        public string ReportBaselineAccepted => "Reference point accepted";
        public string ReportGenerated => "Report generated";
        public string ReportScanScope => "Scan scope";
        public string ReportExportedRows => "Exported rows";
        public string ReportNotAvailable => "n/a";
        public string ReportScopeFull => "Full";
        public string ReportScopeLinksOnly => "Links only";
        /// <summary>
        /// exported 4 and total 8 give "4 of 8".
        /// </summary>
        public string ReportExportedRowsFormat(int exported, int total) => $"{exported} of {total}";
        /// <summary>
        /// Filters use the description|pattern pairs separated by "|" that file dialog Filter
        /// properties expect; the report filter lists Excel first and PDF second.
        /// </summary>
        public string ExcelSaveFilter => "Excel (*.xlsx)|*.xlsx";
        public string ReportSaveFilter => "Excel Workbook (*.xlsx)|*.xlsx|PDF Document (*.pdf)|*.pdf";
        /// <summary>
        /// Long banner for workshared models; it quotes the "Scan main file" button name inside the
        /// text.
        /// </summary>
        public string WorksharingBannerText => "Workshared model: your reference point is stored on this computer (in AppData). Mark as reviewed updates your personal reference point only. After Sync, the list may include changes from other users. Linked models are scanned automatically; use Scan main file to rescan the main project file.";
        /// <summary>
        /// Names are inserted as passed, and the escaped quotes put the word deleted in quotation
        /// marks.
        /// </summary>
        public string WorksetWarningWithNames(string names) => "Not all worksets are open — the list may be incomplete and false \"deleted\" rows are possible. Closed: " + names + ".";
        public string AboutButtonText => "About";
        public string AboutWindowTitle => "About Lormetra — WhatsChanged";
        public string AboutProductName => "Lormetra — WhatsChanged";
        /// <summary>
        /// Version text is appended as given, e.g. "Version 2.1".
        /// </summary>
        public string AboutVersionLabel(string version) => "Version " + version;
        public string AboutDescription => "Compares the current Revit model (main file and loaded links) against your personal reference point and highlights what changed.";
        public string AboutContactLabel => "Contact";
        public string AboutHowToUseButton => "How to use";
        public string AboutCloseButton => "Close";
        public string AboutDataSectionTitle => "Your data";
        public string AboutDataStoragePath => "Storage";
        public string AboutDataFileSize => "File size";
        /// <summary>
        /// Field labels and placeholder texts of the data section in the About window.
        /// </summary>
        public string AboutDataLastReviewed => "Last marked as reviewed";
        public string AboutDataDocumentCount => "Documents in reference point";
        public string AboutDataNotCreatedYet => "Not created yet for this project.";
        public string AboutDataLoading => "Loading…";
        /// <summary>
        /// Picks the unit from fixed thresholds: below 1024 bytes prints whole bytes, below 1048576
        /// prints kilobytes, anything larger prints megabytes; there is no larger unit, so 2 GiB
        /// shows as "2048 MB".
        /// </summary>
        public string FormatFileSize(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            // The "0.#" format keeps one optional decimal: 1536 gives "1.5 KB" and 2048 gives "2
            // KB".
            if (bytes < 1024 * 1024) return $"{bytes / 1024.0:0.#} KB";
            // 5347737 bytes divide to about 5.09999 and round to "5.1 MB".
            return $"{bytes / (1024.0 * 1024.0):0.#} MB";
        }
        /// <summary>
        /// "g" is the current culture's general short date and short time pattern.
        /// </summary>
        public string FormatDateTime(System.DateTime value) => value.ToString("g");
        public string UserGuideWindowTitle => "Lormetra — WhatsChanged";
        /// <summary>
        /// Sections are separated by blank \r\n lines and start with upper-case headings; several
        /// button and option names inside are copied as separate literals, so renaming those labels
        /// requires editing this text too.
        /// </summary>
        public string UserGuideContent => "WHAT THIS TOOL DOES\r\nLormetra — WhatsChanged shows what changed in your Revit project since you last marked the model as reviewed and up to date for yourself. It checks the main file and any linked models. When something changes, you get a notice, can browse the list, jump to each item on the drawing, and save a report to Excel.\r\n\r\nFIRST TIME IN A PROJECT\r\nThe first time you open a project, the tool quietly remembers how the model looks today. You will not see any alerts until something actually changes after that.\r\n\r\nWHEN YOU GET A NOTICE\r\nIf changes appear, a short message pops up in Revit. You can open the changes list or close the message for now. If you close it, the reminder comes back only when new changes are found.\r\n\r\nTHE CHANGES WINDOW\r\n• Narrow the list with the change-type filter, document filter, and search box.\r\n• The summary line shows counts by change type and how many rows match the current filter.\r\n• Click a row to zoom to that element on your current view (main file and linked models).\r\n• Use the document filter to focus on one link or the main project file.\r\n\r\nHIGHLIGHTS IN THE MODEL\r\n• Main project file: added and modified items stay colored on the active view (green — added, yellow — changed) until you mark them as reviewed. Uncheck \"Color changes on view (main file only)\" to keep table row colors without bulk coloring on the view; links are never bulk-colored on the view.\r\n• Linked models: there is no bulk color overlay in the model. Row colors in the table are your legend; click a row to zoom, select, and dim neighbors around that element.\r\n• \"Remove focus effect\" only removes neighbor dimming; main file change colors stay until Mark as reviewed.\r\n\r\nDELETED ELEMENTS\r\nDeleted rows appear in the list only — they cannot be selected in the model. The Details column shows the last known level, type, and position from your reference point.\r\n\r\nMARK AS REVIEWED\r\nWhen you are done reviewing, this button saves the current model as your new personal reference point, clears the list, and removes highlight colors on the main project file. This affects only your list — your colleagues keep their own.\r\n\r\nSHOW ALL CHANGES\r\nIn the background, the tool mainly watches linked models. The Scan main file button on the window panel rescans the main project file and all links.\r\n\r\nEXPORT TO EXCEL\r\nSaves a spreadsheet with the rows you currently see in the list, including any filter and search you applied.\r\n\r\nFINDING AN ELEMENT IN 3D\r\nIf an item is hard to see on your plan or section, the tool can open a dedicated 3D view and frame the element with about 2 meters of surrounding context. Drag the section box handles to widen or narrow what you see. Turn on \"Always open in 3D\" if you always want to jump to 3D without being asked.\r\n\r\nWORKSHARED AND CLOUD PROJECTS\r\nEach person keeps their own reference point — it is not shared with the team. For cloud models (BIM 360 / ACC), your data stays on your computer. An info note in the window explains limitations when they apply. Syncing with the central model does not by itself mean something changed for you, but after sync the list may include changes made by others. Use Scan main file when you need the full picture of the main project file.\r\n\r\nRIBBON\r\nOn the Lormetra tab, click \"Whats Changed\" to open this window.";
        /// <summary>
        /// Tolerance labels; the zero entry has its own literal instead of formatting 0 through
        /// ToleranceMmOption.
        /// </summary>
        public string ToleranceLabel => "Ignore movements under:";
        public string ToleranceTooltip => "Ignore element movements below the specified threshold (excludes Revit floating-point inaccuracies)";
        public string ToleranceZeroOption => "0 mm (All)";
        /// <summary>
        /// "0.#" drops a trailing zero: 0.5 gives "0.5 mm" and 1.0 gives "1 mm".
        /// </summary>
        public string ToleranceMmOption(double mm) => $"{mm:0.#} mm";
        public string SettingsButtonTooltip => "Settings";
        public string SettingsHeader => "Settings";
        public string SettingsToleranceSection => "Ignore movements under";
        public string SettingsTableSection => "Table & Details";
        public string SettingsNavigationSection => "Navigation & Graphics";
        /// <summary>
        /// Slider counterpart of ToleranceZeroOption, differing only in the lower-case "all".
        /// </summary>
        public string ToleranceSliderZeroText => "0 mm (all)";
        /// <summary>
        /// Same format as ToleranceMmOption, so both show matching values.
        /// </summary>
        public string ToleranceSliderValueText(double mm) => $"{mm:0.#} mm";
        /// <summary>
        /// Chip labels put the count in parentheses: 7 gives "All (7)".
        /// </summary>
        public string ChipAll(int count) => $"All ({count})";
        public string ChipAdded(int count) => $"Added ({count})";
        public string ChipModified(int count) => $"Modified ({count})";
        public string ChipDeleted(int count) => $"Deleted ({count})";
        public string ChipLinkReplaced(int count) => $"Links ({count})";
        public string FilterAllCategories => "All categories";
        public string CategoryFilterTooltip => "Filter changes by Revit category";
        /// <summary>
        /// Title, message and buttons of the confirmation shown before the reference point is
        /// updated.
        /// </summary>
        public string ConfirmUpdateBaselineTitle => "Mark as reviewed";
        public string ConfirmUpdateBaselineMessage => "This will mark all detected changes as reviewed, clear highlights, and set the current model state as your new reference point. Do you want to proceed?";
        public string ConfirmButtonProceed => "Mark as reviewed";
        public string ConfirmButtonCancel => "Cancel";
        public string ConfirmDoNotAskAgain => "Don't ask again";
        /// <summary>
        /// Settings label and tooltip pairs for the behavior switches in the settings panel.
        /// </summary>
        public string SettingsConfirmUpdateReferencePointLabel => "Ask confirmation before marking changes as reviewed";
        public string SettingsConfirmUpdateReferencePointTooltip => "When unchecked, clicking Mark as reviewed updates the reference point immediately in 1 click.";
        public string SettingsAutoAcceptHostOnSaveLabel => "Auto-record my own main model edits on save";
        public string SettingsAutoAcceptHostOnSaveTooltip => "When checked, saving (Ctrl+S) and synchronizing record only your own main model edits in the reference point. Changes made by colleagues stay listed until reviewed. Closing without saving records nothing.";
        public string SettingsAutoScanOnDocumentOpenLabel => "Scan model automatically on document open";
        public string SettingsAutoScanOnDocumentOpenTooltip => "When enabled, scans the model and loaded links in the background right after opening the document. When disabled (default), scans only when the What's Changed window is opened.";
        /// <summary>
        /// The timestamp arrives already formatted and is appended unchanged.
        /// </summary>
        public string BaselineReferencePointLabel(string timestamp) => "Reference point: " + timestamp;
        /// <summary>
        /// Shown instead of the label above when no reference point exists yet.
        /// </summary>
        public string BaselineNoReferencePoint => "Reference point: Initial scan (not recorded yet)";
        public string InspectorTitle => "Change Details";
        public string InspectorNoSelection => "Select an element to view detailed property changes";
        public string InspectorOldValueHeader => "Previous";
        public string InspectorNewValueHeader => "Current";
        public string InspectorParameterHeader => "Property / Parameter";
        public string InspectorToggleTooltip => "View detailed property changes";
        public string InspectorCloseTooltip => "Close details panel";
        /// <summary>
        /// count 3 gives "Selected: 3".
        /// </summary>
        public string SelectedItemsCount(int count) => $"Selected: {count}";
        /// <summary>
        /// Takes a long, so large element ids print in full: 123456 gives "Former ID: 123456".
        /// </summary>
        public string FormerElementId(long elementId) => $"Former ID: {elementId}";
        public string EmptyStateScanningTitle => "Scanning the model…";
        public string EmptyStateScanningMessage => "On large models this can take a while. You can keep working; if the model changes, the scan starts over.";
        public string EmptyStateReviewedTitle => "All changes reviewed";
        public string EmptyStateReviewedMessage => "Your reference point is up to date. Scan the main file whenever you want to check the model again.";
        public string EmptyStateNotScannedTitle => "Model not checked yet";
        public string EmptyStateNotScannedMessage => "Scan the main file to find changes since your reference point.";
        /// <summary>
        /// The percent is printed as passed with no clamping: 42 gives "Scanning… 42%".
        /// </summary>
        public string StatusScanningProgress(int percent) => $"Scanning… {percent}%";
        public string CancelScanButton => "Cancel scan";
        public string CancelScanTooltip => "Stop the current model scan.";
        public string StatusScanCancelled => "Scan cancelled.";
        public string StartupFailedTitle => "Lormetra WhatsChanged";
        /// <summary>
        /// The logs directory is appended verbatim at the end of the sentence.
        /// </summary>
        public string StartupFailedMessage(string logsDirectory) => "The add-in could not start and is disabled for this session. Details are in the log: " + logsDirectory;

        public string SettingsUpdateChecksLabel => "Check for plugin updates";
        /// <summary>
        /// Tooltip text states what the update check sends and that the setting applies from the
        /// next start.
        /// </summary>
        public string SettingsUpdateChecksTooltip => "On Revit startup the plugin checks for updates on plugin-updates.example. Only the plugin name and its version are sent. Applies from the next Revit start.";
        public string SettingsCheckUpdatesNowLabel => "Check now";
        public string SettingsCheckUpdatesNowTooltip => "Check for Lormetra plugin updates now.";
    }
}
