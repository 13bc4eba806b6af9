/*
 * Pairs a display mode or a target filter with a title, giving a selection list a fixed value plus
 * the text to show.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lormetra.Segments.Core;

namespace Lormetra.Segments.UI.ViewModels;

public sealed class DisplayModeOption
{
    public DisplayModeOption(SegmentViewDisplayMode mode, string title)
    {
        Mode = mode;
        Title = title;
    }

    public SegmentViewDisplayMode Mode { get; }

    public string Title { get; }
}

public sealed class DisplayFilterOption
{
    public DisplayFilterOption(DisplayTargetFilter filter, string title)
    {
        Filter = filter;
        Title = title;
    }

    public DisplayTargetFilter Filter { get; }

    public string Title { get; }
}
