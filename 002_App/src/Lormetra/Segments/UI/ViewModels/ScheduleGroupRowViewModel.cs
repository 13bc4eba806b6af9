namespace Lormetra.Segments.UI.ViewModels
{
    /// <summary>
    /// A single row in the schedule generation panel.
    ///
    /// Represents one AssemblyName group found in the project, together with
    /// the existing schedule view status and the availability rule flags.
    ///
    /// Use ViewScheduleName as the Revit ViewSchedule.Name for existing views.
    /// StatusLabel is display-only; never pass it to Revit APIs as a view name.
    /// </summary>
    public sealed class ScheduleGroupRowViewModel
    {
        /// <summary>
        /// Data constructor. GroupName: AssemblyName value from Revit.
        /// TypeCount: distinct ElementType count in the group.
        /// IncludedPlateCount: count where Include_in_Tekla_List is true.
        /// ViewExists: true when the target ViewSchedule already exists.
        /// ViewScheduleName: actual Name property of the existing view.
        /// Pass empty string when the view does not exist.
        /// StatusLabel: localized display text.
        /// </summary>
        public ScheduleGroupRowViewModel(
            string groupName,
            int typeCount,
            int includedPlateCount,
            bool viewExists,
            string viewScheduleName,
            string statusLabel)
        {
            // Values are stored as given with no checks; a null viewScheduleName stays null rather
            // than becoming empty.
            GroupName = groupName;
            TypeCount = typeCount;
            IncludedPlateCount = includedPlateCount;
            // Nothing here ties ViewExists to ViewScheduleName; keeping them consistent is up to
            // the caller.
            ViewExists = viewExists;
            ViewScheduleName = viewScheduleName;
            StatusLabel = statusLabel;
        }

        /// <summary>
        /// AssemblyName value as stored in Revit.
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Number of distinct ElementType records in this group.
        /// </summary>
        public int TypeCount { get; }

        /// <summary>
        /// Count of type records where Include_in_Tekla_List is true.
        /// Zero means all types have flag disabled — generation is blocked.
        /// </summary>
        public int IncludedPlateCount { get; }

        /// <summary>
        /// True when the target ViewSchedule already exists in the document.
        /// False when it needs to be created.
        /// </summary>
        public bool ViewExists { get; }

        /// <summary>
        /// Actual Name of the existing ViewSchedule. Use this where you need
        /// the Revit view name, not StatusLabel. Empty when ViewExists is false.
        /// </summary>
        public string ViewScheduleName { get; }

        /// <summary>
        /// Display label for the status column. Never pass to Revit APIs.
        /// </summary>
        public string StatusLabel { get; }

        // Callers should use these instead of writing their own AND-logic.
        public bool CanOpen => ViewExists && IncludedPlateCount > 0;
        /// <summary>
        /// The two flags differ only in ViewExists, so at most one is true. With IncludedPlateCount
        /// zero or below, both are false: an existing view whose group has no included plates can
        /// be neither opened nor created again.
        /// </summary>
        public bool CanCreate => !ViewExists && IncludedPlateCount > 0;
    }
}
