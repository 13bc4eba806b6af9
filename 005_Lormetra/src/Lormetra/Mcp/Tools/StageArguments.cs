using System;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// What to do with the window, the two palettes and the Ribbon. Every part is independent, and an absent part is left alone.
/// </summary>
internal readonly record struct StagePlan(
    WindowChange Window,
    int? Width,
    int? Height,
    int? X,
    int? Y,
    bool? ProjectBrowser,
    bool? Properties,
    string? RibbonTab
)
{
    /// <summary>True when the caller asked for nothing at all, which turns the call into plain reporting.</summary>
    public bool IsEmpty => Window == WindowChange.None && ProjectBrowser is null && Properties is null && RibbonTab is null;
}

/// <summary>
/// The wire shape of <c>revit_stage</c>'s input. <see cref="Parse"/> is what turns it into something the tool can act on.
/// </summary>
/// <remarks>
/// Every field stays <c>null</c> when it was not sent: asking about the stage and nothing else is a normal call.
/// </remarks>
internal sealed partial class StageArguments
{
    /// <summary>The smallest <c>width</c>.</summary>
    public const int MinWidth = 640;

    /// <summary>The largest <c>width</c>, the width of an 8K screen.</summary>
    public const int MaxWidth = 7680;

    /// <summary>The smallest <c>height</c>.</summary>
    public const int MinHeight = 360;

    /// <summary>The largest <c>height</c>, the height of an 8K screen.</summary>
    public const int MaxHeight = 4320;

    /// <summary>Window coordinates are screen coordinates, which run to a few thousand. The bound only turns a mistyped number into an error instead of a window parked somewhere absurd.</summary>
    public const int MaxPosition = 32_000;

    /// <summary>What to do with the main window: its state and, optionally, its size and place.</summary>
    [JsonPropertyName("window")]
    public StageWindowArguments? Window { get; set; }

    /// <summary><c>show</c> makes the Project Browser visible, <c>hide</c> closes it.</summary>
    [JsonPropertyName("projectBrowser")]
    public string? ProjectBrowser { get; set; }

    /// <summary><c>show</c> makes the Properties palette visible, <c>hide</c> closes it.</summary>
    [JsonPropertyName("properties")]
    public string? Properties { get; set; }

    /// <summary>The Ribbon tab to activate, by the name shown in the Ribbon, for example <c>Manage</c>, <c>Modify</c> or <c>Add-Ins</c>.</summary>
    [JsonPropertyName("ribbonTab")]
    public string? RibbonTab { get; set; }

    /// <summary>Checks the arguments and resolves them to a plan.</summary>
    /// <exception cref="McpInvalidParamsException">A palette word other than <c>show</c> or <c>hide</c>, a blank tab name, or a window part that is refused.</exception>
    public StagePlan Parse()
    {
        (WindowChange window, int? width, int? height, int? x, int? y) = ParseWindow(Window);

        // The window is parsed first, so a refused window part is reported before either palette
        // word or the tab name is looked at.
        return new StagePlan(
            window,
            width,
            height,
            x,
            y,
            ParsePalette("projectBrowser", ProjectBrowser),
            ParsePalette("properties", Properties),
            ParseTab(RibbonTab)
        );
    }

    /// <summary>Reads <c>show</c> or <c>hide</c>, leaving an absent palette alone. Anything else is refused by name, because a third word is a mistake rather than a default.</summary>
    private static bool? ParsePalette(string argument, string? value)
    {
        // Absent means leave the palette as it is, which is different from hide; the plan keeps
        // that difference as null.
        if (value is null)
        {
            return null;
        }

        // Surrounding spaces and case are ignored, so " Show " and "HIDE" are both accepted.
        string word = value.Trim();

        if (string.Equals(word, "show", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(word, "hide", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The message names the argument as the wire spells it, so the caller can tell which of
        // the two palettes was refused.
        throw new McpInvalidParamsException($"Argument '{argument}' must be 'show' or 'hide'.");
    }

    /// <summary>Trims a tab name, refusing a blank one.</summary>
    private static string? ParseTab(string? value)
    {
        // An absent tab leaves the Ribbon alone; only a sent but blank name is an error.
        if (value is null)
        {
            return null;
        }

        // The trimmed name is what the plan carries, so later matching against the Ribbon never
        // sees stray spaces.
        string name = value.Trim();

        // A name of only spaces trims to empty and is refused here rather than matching no tab
        // later.
        if (name.Length == 0)
        {
            throw new McpInvalidParamsException("Argument 'ribbonTab' must be the name of a ribbon tab.");
        }

        return name;
    }
}
