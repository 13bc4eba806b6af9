using System.Collections.Generic;

namespace Lormetra.Mcp.Tools;

/// <summary>One saved framing: the view it belongs to and the corners that pin it.</summary>
/// <param name="ViewId">The view the framing belongs to.</param>
/// <param name="Corners">The corners, in world coordinates.</param>
internal readonly record struct ViewFrame(long ViewId, ZoomCorners Corners);

/// <summary>
/// Named frames kept between calls, per document.
/// </summary>
internal sealed class ViewFrameStore
{
    /// <summary>
    /// A ceiling on how many frames a server holds at once, so saving under a fresh name on every call cannot grow without bound.
    /// </summary>
    public const int MaxFrames = 100;

    /// <summary>Keeps the framing under a name in a document, replacing what that name held before.</summary>
    /// <exception cref="Lormetra.Mcp.Protocol.McpInvalidParamsException">The name is empty, or a new name once <see cref="MaxFrames"/> frames are held.</exception>
    public void Save(string document, string name, ViewFrame frame)
    {
        string key = Key(document, name);

        // An existing key may always be overwritten, even at the ceiling; only a new name is
        // refused once 100 frames are held.
        if (!_frames.ContainsKey(key) && _frames.Count >= MaxFrames)
        {
            throw new Lormetra.Mcp.Protocol.McpInvalidParamsException($"Too many saved frames (at most {MaxFrames}). Reuse a frame name to overwrite an old one.");
        }

        _frames[key] = frame;
    }

    /// <summary>Looks a frame up by document and name.</summary>
    public bool TryGet(string document, string name, out ViewFrame frame) => _frames.TryGetValue(Key(document, name), out frame);

    /// <summary>The dictionary key for a name within a document, refusing an empty name.</summary>
    private static string Key(string document, string name)
    {
        // Names are trimmed, so "front" and " front " share one frame; the dictionary comparer
        // also makes them case-insensitive.
        string trimmed = (name ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            throw new Lormetra.Mcp.Protocol.McpInvalidParamsException("Argument 'name' must not be empty.");
        }

        // The newline separates document and name, so document "a" with name "bc" never collides
        // with document "ab" with name "c", as long as a document string holds no newline.
        return document + "\n" + trimmed;
    }

    /// <summary>
    /// Ignoring case applies to the document part of the key as well as the name.
    /// </summary>
    private readonly Dictionary<string, ViewFrame> _frames = new(System.StringComparer.OrdinalIgnoreCase);
}
