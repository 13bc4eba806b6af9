using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Counts a diff's records by type for the summary line, chips and toast.
/// </summary>
public static class ChangeSummaryBuilder
{
    /// <summary>
    /// A link replacement is counted only as LinkReplaced, never among adds, edits or deletes;
    /// Total is the number of records counted.
    /// </summary>
    public static (int Total, int Added, int Modified, int Deleted, int LinkReplaced) CountChanges(IReadOnlyList<ChangeRecord> changes)
    {
        int added = 0, modified = 0, deleted = 0, linkReplaced = 0;
        foreach (var change in changes)
        {
            if (change.IsAggregated) linkReplaced++;
            else if (change.PrimaryType == PrimaryChangeType.Added) added++;
            else if (change.PrimaryType == PrimaryChangeType.Modified) modified++;
            else if (change.PrimaryType == PrimaryChangeType.Deleted) deleted++;
        }

        return (added + modified + deleted + linkReplaced, added, modified, deleted, linkReplaced);
    }
}
