using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>The position of the main window as the window reports it, so the caller can restore it or compare it with what they asked for.</summary>
internal sealed class StageWindowState
{
    /// <summary>
    /// The values are stored as given; nothing here checks them against the bounds that apply to
    /// what a caller asks for.
    /// </summary>
    public StageWindowState(int x, int y, int width, int height, string state)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
        State = state;
    }

    /// <summary>Left edge on the virtual screen, in pixels.</summary>
    [JsonPropertyName("x")]
    public int X { get; }

    /// <summary>Top edge on the virtual screen, in pixels.</summary>
    [JsonPropertyName("y")]
    public int Y { get; }

    /// <summary>Width in pixels.</summary>
    [JsonPropertyName("width")]
    public int Width { get; }

    /// <summary>Height in pixels.</summary>
    [JsonPropertyName("height")]
    public int Height { get; }

    /// <summary>The state the window is in.</summary>
    [JsonPropertyName("state")]
    public string State { get; }
}

/// <summary>
/// Where the main window, the Project Browser, the Properties palette and the Ribbon are.
/// </summary>
internal sealed class StageState
{
    public StageState(StageWindowState window, bool? projectBrowser, bool? properties, string? ribbonTab)
    {
        Window = window;
        // A palette whose state could not be read stays null, and so is left out of the answer
        // instead of being guessed as hide.
        ProjectBrowser = projectBrowser is null ? null : Word(projectBrowser.Value);
        Properties = properties is null ? null : Word(properties.Value);
        RibbonTab = ribbonTab;
    }

    /// <summary>The main window.</summary>
    [JsonPropertyName("window")]
    public StageWindowState Window { get; }

    /// <summary><c>show</c> or <c>hide</c>, or absent when the state is not known.</summary>
    [JsonPropertyName("projectBrowser")]
    public string? ProjectBrowser { get; }

    /// <summary><c>show</c> or <c>hide</c>, or absent when the state is not known.</summary>
    [JsonPropertyName("properties")]
    public string? Properties { get; }

    /// <summary>The active Ribbon tab, by the name the Ribbon shows, or absent when it is not known.</summary>
    [JsonPropertyName("ribbonTab")]
    public string? RibbonTab { get; }

    /// <summary>The word the wire uses for the state a palette is in.</summary>
    private static string Word(bool shown) => shown ? "show" : "hide";
}

/// <summary>
/// What the call reports back: where the stage was, where it now is, and what was asked for but could not be done.
/// </summary>
internal sealed class StageResult
{
    public StageResult(StageState before, StageState after, IReadOnlyList<string> warnings)
    {
        Before = before;
        After = after;
        // An empty list becomes null, so a call that did everything asked carries no warnings
        // field at all rather than an empty one.
        Warnings = warnings.Count > 0 ? warnings : null;
    }

    /// <summary>Where the window, the two palettes and the Ribbon were before the call did anything.</summary>
    [JsonPropertyName("before")]
    public StageState Before { get; }

    /// <summary>Where they are now. The two palette words can still read as before, because the palettes change a moment later; see the summary text.</summary>
    [JsonPropertyName("after")]
    public StageState After { get; }

    /// <summary>What the caller asked for and could not be done, or absent when everything was done as asked.</summary>
    [JsonPropertyName("warnings")]
    public IReadOnlyList<string>? Warnings { get; }
}
