/*
 * Records which document a baseline belongs to and when it was accepted, stamping the current
 * schema version unless another is given.
 */
namespace Lormetra.WhatsChanged.Core.Models;

public sealed class BaselineMetadata
{
    public const int CurrentSchemaVersion = 2;
    public const int CurrentParameterCaptureVersion = 2;

    public required string DocumentKey { get; init; }
    public DateTime AcceptedAt { get; init; }

    /// <summary>Scan schema version that created this baseline.</summary>
    public int SchemaVersion { get; init; } = CurrentSchemaVersion;
}
