/*
 * User-facing text of the plugin, one member per string, so another language comes from another
 * implementation behind ILocalizationService.Current. Fixed texts are get-only properties. Texts
 * that embed a count, a path, a name or a measured value are methods, so each language builds its
 * own sentence order and number format around the arguments. Members are grouped by the surface
 * they belong to: toolbar, table, change descriptions and details, empty states, status line,
 * focus navigation, toast, report, about and settings panels, inspector and scan progress.
 */
namespace Lormetra.WhatsChanged.Core.Localization
{
    public interface IPluginStrings
    {
        /// <summary>
        /// Toolbar and header texts; most buttons and options come as a text property followed by a
        /// matching Tooltip property.
        /// </summary>
        string HeaderText { get; }
        string FocusHintText { get; }
        string BannerText { get; }
        string ScanMainFileButton { get; }
        string ScanMainFileTooltip { get; }
        string FilterTooltip { get; }
        string FilterPlaceholder { get; }
        string ExportReportButton { get; }
        string ExportReportTooltip { get; }
        string ExportToExcelButton { get; }
        string ExportToExcelTooltip { get; }
        string RemoveFocusButton { get; }
        string RemoveFocusTooltip { get; }
        string ConfirmAndClearButton { get; }
        string ConfirmAndClearTooltip { get; }
        string AlwaysOpenIn3D { get; }
        string AlwaysOpenIn3DTooltip { get; }
        string ColorHostChangesOnViewLabel { get; }
        string ColorHostChangesOnViewTooltip { get; }
        string HideDerivativePropertiesLabel { get; }
        string HideDerivativePropertiesTooltip { get; }
        string SecondaryPropertiesTooltipHeader { get; }

        /// <summary>
        /// Headers for the six columns of the changes table.
        /// </summary>
        string ColumnDocument { get; }
        string ColumnChange { get; }
        string ColumnCategory { get; }
        string ColumnElement { get; }
        string ColumnDescription { get; }
        string ColumnDetails { get; }

        /// <summary>
        /// FilterAll and FilterAllDocuments are the catch-all entries; the four ChangeType texts
        /// cover the three PrimaryChangeType values plus AggregatedChangeType.LinkReplaced, the
        /// same set ChangeFilterKeys names.
        /// </summary>
        string FilterAll { get; }
        string FilterAllDocuments { get; }
        string ChangeTypeAdded { get; }
        string ChangeTypeDeleted { get; }
        string ChangeTypeModified { get; }
        string ChangeTypeLinkReplaced { get; }

        /// <summary>
        /// One tag label per ChangeTag value, seven on each side, so a new tag needs a new label
        /// here.
        /// </summary>
        string TagLocation { get; }
        string TagDimensions { get; }
        string TagGeometry { get; }
        string TagType { get; }
        string TagLevel { get; }
        string TagPhase { get; }
        string TagParameters { get; }

        /// <summary>
        /// One description per ChangeTag kind, plus a generic DescriptionModified, added and
        /// removed elements, a replaced link file and an unavailable document.
        /// </summary>
        string DescriptionElementAdded { get; }
        string DescriptionElementRemoved { get; }
        string DescriptionLocationChanged { get; }
        string DescriptionDimensionsChanged { get; }
        string DescriptionGeometryChanged { get; }
        string DescriptionTypeChanged { get; }
        string DescriptionLevelChanged { get; }
        string DescriptionPhaseChanged { get; }
        string DescriptionParametersChanged { get; }
        string DescriptionModified { get; }
        string DescriptionLinkFileReplaced { get; }
        string DescriptionDocumentUnavailable { get; }

        string DetailsNewElement { get; }
        string DetailsElementRemoved { get; }
        string DetailsDimensionsChanged { get; }
        string DetailsGeometryChanged { get; }
        string DetailsLocationChanged { get; }
        string DetailsParametersChanged { get; }
        /// <summary>
        /// Distance comes in as whole millimetres, so rounding happens before the call; a 12.6 mm
        /// move must already be 12 or 13.
        /// </summary>
        string DetailsMoved(int distanceMm);
        /// <summary>
        /// Per-axis offsets as doubles; how many decimals appear in the text is up to each
        /// implementation.
        /// </summary>
        string DetailsDelta(double dx, double dy, double dz);
        /// <summary>
        /// Each Change method takes the old and the new value, and the matching Single method takes
        /// one value, for Type, Level and Phase alike.
        /// </summary>
        string DetailsTypeChange(string oldValue, string newValue);
        string DetailsTypeSingle(string type);
        string DetailsLevelChange(string oldValue, string newValue);
        string DetailsLevelSingle(string level);
        string DetailsPhaseChange(string oldValue, string newValue);
        string DetailsPhaseSingle(string phase);
        string DetailsParameterChange(string parameterName, string oldValue, string newValue);
        string DetailsAndMore(int count);
        string DetailsLinkFileReplaced { get; }
        string DetailsEmptyValue { get; }
        /// <summary>
        /// Both take a details string that is already built and wrap it for a deleted row, either
        /// as last-known values or with the document-unavailable note.
        /// </summary>
        string DetailsDeletedLastKnown(string details);
        string DetailsDeletedDocumentUnavailable(string details);
        /// <summary>
        /// Both summaries take counts for the four change kinds; the table version also takes a
        /// showing count next to total, while the toast version takes only total.
        /// </summary>
        string FormatChangesSummary(int added, int modified, int deleted, int linkReplaced, int showing, int total);
        string FormatToastChangesSummary(int added, int modified, int deleted, int linkReplaced, int total);

        /// <summary>
        /// Empty-state title and message pairs; the baseline and no-changes states each have their
        /// own pair.
        /// </summary>
        string EmptyStateBaselineTitle { get; }
        string EmptyStateBaselineMessage { get; }
        string EmptyStateNoChangesTitle { get; }
        string EmptyStateNoChangesMessage { get; }
        string EmptyStateRescanModelButton { get; }
        string EmptyStateFilterTitle { get; }
        string EmptyStateFilterMessage { get; }
        string EmptyStateResetFiltersButton { get; }

        string UserGuideSubtitle { get; }

        string StatusNoPendingChanges { get; }
        string StatusMarkingReviewed { get; }
        string StatusChangesAccepted { get; }
        /// <summary>
        /// Text for a failed accept, the state IPendingDiffSession.AcceptFailed keeps so that an
        /// empty diff is not read as a successful accept.
        /// </summary>
        string StatusAcceptFailed { get; }
        string StatusNoChangesToExport { get; }
        string StatusNoRowsToExport { get; }
        string StatusBaselineEstablished { get; }
        string StatusChangesSelectRow(int count);
        string StatusReportSaved(string path);

        string DefaultProjectName { get; }

        string FocusFailedSeeLog { get; }
        string FocusSelectSpecificRow { get; }
        string FocusDeletedNotInModel { get; }
        string FocusDeletedSeeDetails { get; }
        string FocusNoActiveView { get; }
        string FocusStayedOnCurrentView { get; }
        string FocusCouldNotZoom { get; }
        string FocusCouldNotDetermineBounds { get; }
        string FocusOpened3DCouldNotZoom { get; }

        // Popup shown when the element is not in any open document's active 2D view
        // (common after opening a 3D-only copy). Yes opens a plugin 3D view for zoom.
        string FocusNavigationMessage { get; }
        /// <summary>
        /// Buttons and window title of the navigation popup whose question
        /// IFocusNavigationPrompt.PromptOpenPlugin3DView asks.
        /// </summary>
        string FocusNavigationOpen3D { get; }
        string FocusNavigationCancel { get; }
        string FocusNavigationWindowTitle { get; }

        string ToastViewChanges { get; }
        string ToastAcceptChanges { get; }
        string ToastIgnore { get; }
        /// <summary>
        /// Document name and change count arrive as arguments, so wording and plural forms stay
        /// with each language.
        /// </summary>
        string ToastDocumentUpdated(string documentName);
        string ToastChangesDetected(int count);

        string RibbonButtonLabel { get; }
        string RibbonButtonTooltip { get; }

        string ReportSheetName { get; }
        string ReportProject { get; }
        string ReportChangesDetected { get; }
        string ReportBaselineAccepted { get; }
        string ReportGenerated { get; }
        string ReportScanScope { get; }
        /// <summary>
        /// Labels for the two ScanScope values, Full and LinksOnly.
        /// </summary>
        string ReportScopeFull { get; }
        string ReportScopeLinksOnly { get; }
        string ReportExportedRows { get; }
        string ReportNotAvailable { get; }
        /// <summary>
        /// Takes the exported and the total row counts, for example 40 and 120.
        /// </summary>
        string ReportExportedRowsFormat(int exported, int total);
        string ExcelSaveFilter { get; }
        string ReportSaveFilter { get; }

        string WorksharingBannerText { get; }
        /// <summary>
        /// Workset names arrive as one string that the caller has already joined.
        /// </summary>
        string WorksetWarningWithNames(string names);

        string AboutButtonText { get; }
        string AboutWindowTitle { get; }
        string AboutProductName { get; }
        string AboutVersionLabel(string version);
        string AboutDescription { get; }
        string AboutContactLabel { get; }
        string AboutHowToUseButton { get; }
        string AboutCloseButton { get; }

        string AboutDataSectionTitle { get; }
        string AboutDataStoragePath { get; }
        string AboutDataFileSize { get; }
        string AboutDataLastReviewed { get; }
        string AboutDataDocumentCount { get; }
        string AboutDataNotCreatedYet { get; }
        string AboutDataLoading { get; }
        /// <summary>
        /// Size in bytes and DateTime values are formatted by the strings implementation, so units
        /// and date order follow the chosen language.
        /// </summary>
        string FormatFileSize(long bytes);
        string FormatDateTime(System.DateTime value);

        string UserGuideWindowTitle { get; }
        string UserGuideContent { get; }

        // Tolerance and settings panel
        string ToleranceLabel { get; }
        string ToleranceTooltip { get; }
        /// <summary>
        /// Zero tolerance gets its own fixed option and slider text, while nonzero values go
        /// through ToleranceMmOption and ToleranceSliderValueText with the millimetre value; per
        /// IDiffEngine.Compare, zero means any nonzero shift counts as a change.
        /// </summary>
        string ToleranceZeroOption { get; }
        string ToleranceMmOption(double mm);
        string SettingsButtonTooltip { get; }
        string SettingsHeader { get; }
        string SettingsToleranceSection { get; }
        string SettingsTableSection { get; }
        string SettingsNavigationSection { get; }
        string ToleranceSliderZeroText { get; }
        string ToleranceSliderValueText(double mm);
        /// <summary>
        /// One chip per ChangeFilterKeys value, each taking the number of changes of that kind.
        /// </summary>
        string ChipAll(int count);
        string ChipAdded(int count);
        string ChipModified(int count);
        string ChipDeleted(int count);
        string ChipLinkReplaced(int count);
        string FilterAllCategories { get; }
        string CategoryFilterTooltip { get; }

        string ConfirmUpdateBaselineTitle { get; }
        string ConfirmUpdateBaselineMessage { get; }
        string ConfirmButtonProceed { get; }
        string ConfirmButtonCancel { get; }
        string ConfirmDoNotAskAgain { get; }
        string SettingsConfirmUpdateReferencePointLabel { get; }
        string SettingsConfirmUpdateReferencePointTooltip { get; }
        string SettingsAutoAcceptHostOnSaveLabel { get; }
        string SettingsAutoAcceptHostOnSaveTooltip { get; }
        string SettingsAutoScanOnDocumentOpenLabel { get; }
        string SettingsAutoScanOnDocumentOpenTooltip { get; }

        /// <summary>
        /// Takes the timestamp as text, so its formatting is done before the call;
        /// BaselineNoReferencePoint covers the case with no timestamp.
        /// </summary>
        string BaselineReferencePointLabel(string timestamp);
        string BaselineNoReferencePoint { get; }

        // Property inspector dock
        string InspectorTitle { get; }
        string InspectorNoSelection { get; }
        string InspectorOldValueHeader { get; }
        string InspectorNewValueHeader { get; }
        string InspectorParameterHeader { get; }
        string InspectorToggleTooltip { get; }
        string InspectorCloseTooltip { get; }

        // Multi-selection labels
        string SelectedItemsCount(int count);
        /// <summary>
        /// Element id as a 64-bit value, matching the ElementId INTEGER column of the element
        /// tables.
        /// </summary>
        string FormerElementId(long elementId);

        // Empty states (contextual)
        string EmptyStateScanningTitle { get; }
        string EmptyStateScanningMessage { get; }
        string EmptyStateReviewedTitle { get; }
        string EmptyStateReviewedMessage { get; }
        string EmptyStateNotScannedTitle { get; }
        string EmptyStateNotScannedMessage { get; }

        // Scan progress / cancel
        string StatusScanningProgress(int percent);
        string CancelScanButton { get; }
        string CancelScanTooltip { get; }
        string StatusScanCancelled { get; }

        // Startup failure
        string StartupFailedTitle { get; }
        /// <summary>
        /// Takes the logs directory path so the message can point the user to it.
        /// </summary>
        string StartupFailedMessage(string logsDirectory);

        // Settings checkbox: update checks
        string SettingsUpdateChecksLabel { get; }
        string SettingsUpdateChecksTooltip { get; }

        // Manual "check for updates" button in the settings panel
        string SettingsCheckUpdatesNowLabel { get; }
        string SettingsCheckUpdatesNowTooltip { get; }
    }
}
