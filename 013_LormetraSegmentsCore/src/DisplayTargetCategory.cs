/*
 * Pairs a view category enum with a filter enum; the filter has the same members except that Other
 * is replaced by All.
 */
namespace Lormetra.Segments.Core;

public enum DisplayTargetCategory
{
    Other,
    ThreeD,
    Plans,
    Sections,
    Elevations,
    Sheets,
}

public enum DisplayTargetFilter
{
    All,
    ThreeD,
    Plans,
    Sections,
    Elevations,
    Sheets,
}
