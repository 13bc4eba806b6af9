/*
 * Six view categories; All is listed first, so it is the default value.
 */
namespace Core
{
    public enum ViewKind
    {
        All,
        ThreeD,
        Plans,
        Sections,
        Elevations,
        Sheets
    }
}
