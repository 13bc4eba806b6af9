/*
 * Computes where the hub window opens, either as a default top-right placement for a given screen
 * rectangle or as a saved placement that is validated and pulled back into it. TryCreate rejects
 * missing, non-finite or non-positive saved values and clamps the size, then hands over to
 * ClampPosition. ClampPosition keeps part of the window on screen horizontally and, when it fits,
 * all of it vertically above a bottom margin. HubWindowLayout carries the result with a section,
 * and its CreateDefault uses the default size at the default position.
 */
namespace Lormetra.Segments.UI.Hub;

/// <summary>
/// Pure geometry for restoring the Segments Hub Toplevel window. Clamps saved placement into the current
/// virtual screen so the window does not open off-screen after monitor changes.
/// </summary>
public static class HubWindowBounds
{
    public const double DefaultWidth = 920;
    public const double DefaultHeight = 720;
    public const double MinWidth = 920;
    public const double MinHeight = 600;
    public const double MinVisibleWidth = 100;
    public const double MinVisibleHeight = 100;
    public const double DefaultTopMargin = 16;
    public const double DefaultRightMargin = 20;

    /// <summary>Extra height above the work area bottom so the window does not start under the shell footer toolbar.</summary>
    public const double BottomSafeMargin = 48;

    public static (double left, double top) CreateDefaultPosition(
        double screenLeft, double screenTop, double screenWidth, double screenHeight,
        double width, double height)
    {
        // Example: a 1920x1080 screen at 0,0 with a 920x720 window gives left 1920 - 920 - 20 =
        // 980 and top 16, which fits above 1080 - 48.
        var left = screenLeft + screenWidth - width - DefaultRightMargin;
        var top = screenTop + DefaultTopMargin;

        if (left < screenLeft)
            left = screenLeft;
        // A window that would reach the bottom margin is centered in the space above that margin,
        // but never above screenTop; a 700-high screen with height 720 gives top 0.
        if (top + height > screenTop + screenHeight - BottomSafeMargin)
            top = screenTop + Math.Max(0, screenHeight - height - BottomSafeMargin) / 2.0;

        return (left, top);
    }

    public static bool TryCreate(
        double? left, double? top, double? width, double? height,
        double screenLeft, double screenTop, double screenWidth, double screenHeight,
        out double clampedLeft, out double clampedTop, out double clampedWidth, out double clampedHeight)
    {
        // The out values are set before any return, so a false result still hands back position
        // 0,0 and the default size.
        clampedLeft = 0;
        clampedTop = 0;
        clampedWidth = DefaultWidth;
        clampedHeight = DefaultHeight;

        if (left is null || top is null || width is null || height is null)
            return false;
        if (!double.IsFinite(left.Value) || !double.IsFinite(top.Value)
            || !double.IsFinite(width.Value) || width.Value <= 0
            || !double.IsFinite(height.Value) || height.Value <= 0)
        {
            return false;
        }

        // Each upper bound is raised to at least its lower bound so Clamp always gets min <= max.
        // Example: on a 1920 screen a saved width of 500 becomes 920 and 3000 becomes 1920; a
        // height of 400 becomes 600.
        clampedWidth = Clamp(width.Value, DefaultWidth, Math.Max(DefaultWidth, screenWidth));
        clampedHeight = Clamp(height.Value, MinHeight, Math.Max(MinHeight, screenHeight));

        (clampedLeft, clampedTop) = ClampPosition(
            left.Value, top.Value, clampedWidth, clampedHeight,
            screenLeft, screenTop, screenWidth, screenHeight);
        return true;
    }

    public static (double left, double top) ClampPosition(
        double left, double top, double width, double height,
        double screenLeft, double screenTop, double screenWidth, double screenHeight)
    {
        var screenRight = screenLeft + screenWidth;
        var screenBottom = screenTop + screenHeight;

        // Bounds for the left edge that keep at least 100 px of width on screen: for width 920 on
        // 0..1920, left ranges from -820 to 1820.
        var minVisibleRight = screenLeft - width + MinVisibleWidth;
        var maxVisibleRight = screenRight - MinVisibleWidth;
        var minVisibleBottom = screenTop;
        // Vertically the whole window must fit between screenTop and the bottom margin: height 720
        // on a 1080 screen allows top from 0 to 312.
        var maxVisibleBottom = screenBottom - height - BottomSafeMargin;

        // When no position satisfies both bounds the window is centered instead, and the same
        // holds vertically; height 720 on a 700 screen gives top -10.
        if (minVisibleRight > maxVisibleRight)
            left = screenLeft + (screenWidth - width) / 2.0;
        else
            left = Clamp(left, minVisibleRight, maxVisibleRight);

        if (minVisibleBottom > maxVisibleBottom)
            top = screenTop + (screenHeight - height) / 2.0;
        else
            top = Clamp(top, minVisibleBottom, maxVisibleBottom);

        return (left, top);
    }

    private static double Clamp(double value, double min, double max)
        => value < min ? min : (value > max ? max : value);
}

/// <summary>Full restore payload for a hub window placement.</summary>
public sealed class HubWindowLayout
{
    public HubWindowLayout(double left, double top, double width, double height, HubSection section, bool hasSavedBounds)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
        Section = section;
        HasSavedBounds = hasSavedBounds;
    }

    public double Left { get; }
    public double Top { get; }
    public double Width { get; }
    public double Height { get; }
    public HubSection Section { get; }
    public bool HasSavedBounds { get; }

    public static HubWindowLayout CreateDefault(
        double screenLeft, double screenTop, double screenWidth, double screenHeight,
        HubSection section = HubSection.Catalog)
    {
        var (left, top) = HubWindowBounds.CreateDefaultPosition(
            screenLeft, screenTop, screenWidth, screenHeight,
            HubWindowBounds.DefaultWidth, HubWindowBounds.DefaultHeight);
        // HasSavedBounds is false, marking this layout as not coming from saved bounds.
        return new HubWindowLayout(left, top, HubWindowBounds.DefaultWidth, HubWindowBounds.DefaultHeight, section, false);
    }
}
