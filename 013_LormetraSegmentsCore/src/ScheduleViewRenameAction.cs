namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Outcome of <see cref="ScheduleViewRenameDecision.Decide"/>.
    /// </summary>
    public abstract record ScheduleViewRenameAction
    {
        /// <summary>Nothing to do: the view already matches the filter group.</summary>
        public static readonly ScheduleViewRenameAction NoOp = new NoOpAction();

        /// <summary>Rewrite segments and the filter group from <paramref name="oldGroup"/> to
        /// <paramref name="newGroup"/>.</summary>
        public static ScheduleViewRenameAction Apply(string oldGroup, string newGroup) => new ApplyAction(oldGroup, newGroup);

        /// <summary>The rename would collide with another plugin schedule name; do not touch
        /// segments or the filter group.</summary>
        public static ScheduleViewRenameAction Conflict(string oldGroup, string newGroup) => new ConflictAction(oldGroup, newGroup);

        /// <summary>
        /// Callers tell outcomes apart by type. Records compare by value, so any NoOpAction equals
        /// the shared NoOp.
        /// </summary>
        public sealed record NoOpAction : ScheduleViewRenameAction;

        /// <summary>
        /// Decide passes both groups already normalized.
        /// </summary>
        public sealed record ApplyAction(string OldGroup, string NewGroup) : ScheduleViewRenameAction;

        public sealed record ConflictAction(string OldGroup, string NewGroup) : ScheduleViewRenameAction;
    }
}
