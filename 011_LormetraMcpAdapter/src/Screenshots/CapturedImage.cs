namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>
/// A captured window picture: the PNG bytes and its size in pixels.
/// </summary>
internal sealed record CapturedImage(byte[] Png, int Width, int Height);
