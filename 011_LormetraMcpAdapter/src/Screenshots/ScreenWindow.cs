namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>
/// One window of another program, in desktop coordinates: X and Y are pixels from the top-left corner of the whole
/// screen (possibly negative when a monitor is placed above or to the left of the main one) and top to bottom is the
/// same as in the PNG file.
/// </summary>
internal readonly record struct ScreenWindow(
    long Handle,
    long OwnerHandle,
    string Title,
    string ClassName,
    int X,
    int Y,
    int Width,
    int Height,
    bool IsMinimized,
    bool IsCloaked,
    bool IsEnabled = true);
