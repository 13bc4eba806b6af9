/*
 * Builds string identity keys for host and linked documents, plus SHA-256 hex fingerprints. Host
 * keys prefer a non-empty project GUID written as 32 hex digits and fall back to a hash of the
 * normalized path. Equality compares Value ordinally and case-sensitively.
 */
namespace Lormetra.WhatsChanged.Core.Models;

/// <summary>Stable identity for a captured document (host model or one linked model).</summary>
public sealed class DocumentKey : IEquatable<DocumentKey>
{
    public string Value { get; }

    private DocumentKey(string value) => Value = value;

    public static DocumentKey ForHost(Guid? projectGuid, string absolutePath)
    {
        if (projectGuid is { } guid && guid != Guid.Empty)
            return new DocumentKey($"host:{guid:N}");

        // A null path becomes empty, slashes turn into backslashes, trailing ones drop and case
        // folds, so c:/a/b/ and C:\A\B hash alike.
        var hash = HashString(NormalizePath(absolutePath ?? string.Empty));
        return new DocumentKey($"host:path:{hash}");
    }

    public static DocumentKey ForLink(long revitLinkTypeId, string? absolutePath = null)
        => new($"link:{revitLinkTypeId}");

    public static DocumentKey Parse(string value) => new(value);

    public static string ComputeFileFingerprint(long fileSize, DateTime lastWriteUtc, Guid? projectGuid)
    {
        // A null project GUID formats as empty here, so the hash then depends only on the file
        // size and write ticks.
        var raw = $"{fileSize}|{lastWriteUtc.Ticks}|{projectGuid:N}";
        return HashString(raw);
    }

    public static string HashString(string input) => HashHelper.Sha256Hex(input);

    private static string NormalizePath(string path)
        => path.Replace('/', '\\').TrimEnd('\\').ToUpperInvariant();

    public bool Equals(DocumentKey? other) => other is not null && Value == other.Value;
    public override bool Equals(object? obj) => obj is DocumentKey other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value;
}
