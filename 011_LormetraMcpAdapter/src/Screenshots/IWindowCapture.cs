namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>
/// Takes the offscreen picture of a window. Exists so the screenshot logic
/// stays testable without the desktop (the render path itself runs in Win32).
/// </summary>
internal interface IWindowCapture
{
    /// <summary>
    /// Draws the window's client area (without dialog drop shadow) offscreen
    /// and encodes it as PNG.
    /// </summary>
    /// <param name="maxWidth">Scale cap in pixels; <c>null</c> keeps the size in device pixels.</param>
    Task<CapturedImage> CaptureAsync(ScreenWindow window, int? maxWidth, CancellationToken cancellationToken);
}
