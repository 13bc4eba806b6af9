// Stand-in for the CAD host's API (the built-in palettes' ids).
namespace Autodesk.Revit.UI.DockablePanes;

public static class BuiltInDockablePanes
{
    public static DockablePaneId ProjectBrowser { get; } = new(new Guid("00000000-0000-0000-0000-00000000b001"));
    public static DockablePaneId PropertiesPalette { get; } = new(new Guid("00000000-0000-0000-0000-00000000b002"));
    public static DockablePaneId SystemBrowser { get; } = new(new Guid("00000000-0000-0000-0000-00000000b003"));
}
