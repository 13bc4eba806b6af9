/*
 * Groups one captured document's elements under its key; the fingerprint and element list default
 * to empty rather than null.
 */
namespace Lormetra.WhatsChanged.Core.Models;

public sealed class DocumentCapture
{
    public required string DocumentKey { get; init; }
    public required string DisplayName { get; init; }
    public bool IsHost { get; init; }
    public string FileFingerprint { get; init; } = string.Empty;
    public IReadOnlyList<ElementCapture> Elements { get; init; } = Array.Empty<ElementCapture>();
}
