namespace Lormetra.ModelGuard.ViewModels;

/// <summary>
/// Left navigation item for the Settings hub.
/// </summary>
public sealed class HubNavItem
{
    public HubNavItem(string key, string displayName)
    {
        Key = key;
        DisplayName = displayName;
    }

    public string Key { get; }

    public string DisplayName { get; }

    /// <summary>
    /// Without an item template, the list box shows this DisplayName; Key is what identifies the
    /// section.
    /// </summary>
    public override string ToString() => DisplayName;
}
