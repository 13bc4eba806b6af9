namespace Lormetra.Mcp.Connect;

/// <summary>
/// A row of the activity dropdown: the raw plugin id (the value the feed filters on) and the display
/// name the combo box shows.
/// </summary>
internal sealed record ActivityPluginFilterOption(string PluginId, string DisplayName);
