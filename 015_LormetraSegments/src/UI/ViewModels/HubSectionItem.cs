/*
 * Pairs a hub section with its display title for lists of sections; both values are fixed at
 * construction.
 */
using Lormetra.Segments.UI.Hub;

namespace Lormetra.Segments.UI.ViewModels;

public sealed class HubSectionItem
{
    public HubSectionItem(HubSection section, string title)
    {
        Section = section;
        Title = title;
    }

    public HubSection Section { get; }

    public string Title { get; }
}
