/*
 * Reports a focus-on-change request's outcome: zoom, selection, view switch, cancellation and a
 * status message.
 */
namespace Lormetra.WhatsChanged.Core.Models;

public sealed class FocusChangeResult
{
    public bool Zoomed { get; init; }
    public bool Selected { get; init; }
    public bool ViewSwitched { get; init; }
    public bool Cancelled { get; init; }
    public string StatusMessage { get; init; } = string.Empty;
}
