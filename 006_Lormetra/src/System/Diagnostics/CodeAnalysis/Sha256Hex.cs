namespace Lormetra.Updater
{
    /// <summary>
    /// Validation for the SHA-256 digest carried by manifests and update notices.
    /// </summary>
    /// <remarks>
    /// An installer must independently hash the bytes it downloads and reject any
    /// mismatch. This primitive only validates shape.
    /// </remarks>
    public static class Sha256Hex
    {
        /// <summary>A SHA-256 digest is 32 bytes, hex-encoded: 64 characters.</summary>
        public const int HexLength = 64;

        /// <summary>
        /// Validates and normalizes a SHA-256 hex digest. Surrounding whitespace is
        /// trimmed and letters are lower-cased, so a published upper-case digest
        /// compares equal to one produced by a hasher's <c>X2</c> format.
        /// </summary>
        /// <returns><c>true</c> and the normalized digest when valid; otherwise
        /// <c>false</c> and <paramref name="normalized"/> is <c>null</c>.</returns>
        /// <remarks>
        /// Validation is on shape only: it accepts any 32-byte value, including the
        /// all-zero digest.
        /// </remarks>
        public static bool TryNormalize(
            string? raw,
            [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? normalized)
        {
            normalized = null;
            if (string.IsNullOrWhiteSpace(raw))
                return false;

            string value = raw!.Trim();
            if (value.Length != HexLength)
                return false;

            string lower = value.ToLowerInvariant();
            foreach (char c in lower)
            {
                bool hex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f');
                if (!hex)
                    return false;
            }

            normalized = lower;
            return true;
        }
    }
}
