using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Decides what to do when a schedule view is renamed, so the filter group follows
    /// the name. UI-free.
    /// </summary>
    public static class ScheduleViewRenameDecision
    {
        /// <param name="viewName">The view's new name.</param>
        /// <param name="filterGroup">The view's current filter group (may be empty).</param>
        /// <param name="otherPluginScheduleOwnsNewName">True if another plugin schedule is
        /// already called <c>viewName</c>.</param>
        public static ScheduleViewRenameAction Decide(
            string? viewName,
            string? filterGroup,
            bool otherPluginScheduleOwnsNewName)
        {
            // Without a filter group, nothing has to follow the rename, whatever the new name is.
            if (string.IsNullOrWhiteSpace(filterGroup))
            {
                return ScheduleViewRenameAction.NoOp;
            }

            // Both sides go through the same normalization before the ordinal comparison, so names
            // that normalize alike count as unchanged.
            var currentGroup = SegmentDefinition.NormalizeScheduleGroup(filterGroup);
            var newGroup = SegmentDefinition.NormalizeScheduleGroup(viewName);
            if (string.Equals(currentGroup, newGroup, System.StringComparison.Ordinal))
            {
                return ScheduleViewRenameAction.NoOp; // filter group already matches the name
            }

            // The collision flag is checked only after equality, so a rename that leaves the group
            // unchanged is NoOp even when flagged.
            if (otherPluginScheduleOwnsNewName)
            {
                // Name collision with another plugin schedule: leave segments and the filter group untouched.
                return ScheduleViewRenameAction.Conflict(currentGroup, newGroup);
            }

            return ScheduleViewRenameAction.Apply(currentGroup, newGroup);
        }
    }
}
