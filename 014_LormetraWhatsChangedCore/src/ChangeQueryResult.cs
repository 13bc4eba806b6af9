namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// One page of <see cref="ChangeQuery.Run"/>: MatchedTotal counts every row, FilteredTotal the rows the filter
/// kept; NextOffset is null on the last page; Counts cover the whole diff.
/// </summary>
public sealed record ChangeQueryResult(
    IReadOnlyList<ChangeRow> Rows,
    int MatchedTotal,
    int FilteredTotal,
    int? NextOffset,
    ChangeCounts Counts);

/// <summary>Per-type counts of a diff; Total also includes link-replacement rows.</summary>
public sealed record ChangeCounts(int Total, int Added, int Modified, int Deleted);
