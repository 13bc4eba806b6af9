namespace Lormetra.Mcp.Adapter.Timeline;

/// <summary>The four timeline actions. Serialised lower-case (<c>--at=start|mark|stop|status</c>).</summary>
internal enum TimelineAction
{
    /// <summary>Open a snapshot; stops the open one first (<c>--label=initial</c>).</summary>
    Start,

    /// <summary>Named combined snapshot of bitmap and kernel events.</summary>
    Mark,

    /// <summary>Close the snapshot; bitmaps and <c>snapshot-end</c> in the kernel file.</summary>
    Stop,

    /// <summary>Open IDs, last since-last delta, buffer fill.</summary>
    Status,
}
