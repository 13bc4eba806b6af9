namespace Lormetra.Segments.UI.Hub;

/// <summary>Разделы окна хаба.</summary>
public enum HubSection
{
    /// <summary>
    /// The order matches the hub's sections; Help has no section-title string.
    /// </summary>
    Catalog,
    Schedule,
    Display,
    Help,
}
