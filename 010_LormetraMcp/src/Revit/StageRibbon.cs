using System.Linq;
using Autodesk.Windows;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// The ribbon tab part of staging: which tab is active, and making another one active. The
/// request is matched by <see cref="RibbonTabMatcher"/> against the tabs that are shown.
/// </summary>
internal static class StageRibbon
{
    public static void Activate(string requested)
    {
        var tabs = Ribbon().Tabs.Where(t => t.IsVisible).ToArray();
        var candidates = tabs.Select(t => new RibbonTabCandidate(t.Id ?? "", (t.Title ?? "").Trim())).ToArray();
        var match = RibbonTabMatcher.Find(candidates, requested);
        tabs[System.Array.IndexOf(candidates, match)].IsActive = true;
    }

    /// <summary>The title of the active tab, or <c>null</c> when none is active.</summary>
    public static string? ActiveTitle() => Ribbon().ActiveTab?.Title;

    private static RibbonControl Ribbon() =>
        ComponentManager.Ribbon ?? throw new System.InvalidOperationException("The Revit ribbon is not loaded yet.");
}
