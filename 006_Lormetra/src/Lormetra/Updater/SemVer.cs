using System;

namespace Lormetra.Updater
{
    /// <summary>
    /// A minimal semantic-version value sufficient for the manifest contract:
    /// <c>Major.Minor.Patch</c> with an optional pre-release part and an ignored
    /// build part. Comparison follows SemVer 2.0.0 precedence rules, because the
    /// update rule must decide whether a remote release is newer than the
    /// installed one.
    /// </summary>
    public readonly struct SemVer : IComparable<SemVer>, IEquatable<SemVer>
    {
        // A defensive bound, not a hard constraint: no real release comes near it.
        private const int MaxTextLength = 64;
        /// <summary>
        /// Nine digits is the most that always fits an int: 999999999 is below int.MaxValue, so
        /// TryParseNumber cannot overflow.
        /// </summary>
        private const int MaxDigits = 9;

        // Null means "no pre-release" (which sorts higher than any pre-release).
        private readonly string? _preRelease;

        /// <summary>
        /// Only TryParse calls this. An empty pre-release is stored as null so that "1.2.3" and
        /// "1.2.3-" can never differ in storage.
        /// </summary>
        private SemVer(int major, int minor, int patch, string? preRelease)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            // PreRelease maps null back to an empty string, so callers never see null.
            _preRelease = string.IsNullOrEmpty(preRelease) ? null : preRelease;
        }

        /// <summary>Major version component.</summary>
        public int Major { get; }

        /// <summary>Minor version component.</summary>
        public int Minor { get; }

        /// <summary>Patch version component.</summary>
        public int Patch { get; }

        /// <summary>
        /// Pre-release suffix without the leading hyphen, or an empty string for a
        /// release version.
        /// </summary>
        public string PreRelease => _preRelease ?? string.Empty;

        /// <summary>
        /// Parses a version string. A leading <c>v</c>/<c>V</c> is tolerated (CI tags
        /// commonly use it) and a numeric part must have two to four segments.
        /// </summary>
        /// <returns><c>true</c> when the text is a usable version; otherwise
        /// <c>false</c> and <paramref name="version"/> is left at its default.</returns>
        public static bool TryParse(string? text, out SemVer version)
        {
            // Every early return leaves version at default, which is 0.0.0 with no pre-release.
            version = default;
            if (text is null)
                return false;

            // Surrounding whitespace is trimmed before the length cap applies, so padded text up
            // to any length is still accepted.
            string value = text.Trim();
            if (value.Length == 0 || value.Length > MaxTextLength)
                return false;

            // Release tags commonly carry a "v" prefix.
            if (value[0] is 'v' or 'V')
                value = value.Substring(1);

            // Build metadata never affects precedence; discard it.
            int plus = value.IndexOf('+');
            // The build part is cut before the hyphen search, so a hyphen inside build metadata
            // ("1.0+a-b") never starts a pre-release.
            if (plus >= 0)
                value = value.Substring(0, plus);

            string? preRelease = null;
            // The first hyphen starts the pre-release. Later hyphens stay inside it, where
            // IsValidPreRelease allows them: "1.0.0-rc-1" has the pre-release "rc-1".
            int hyphen = value.IndexOf('-');
            if (hyphen >= 0)
            {
                preRelease = value.Substring(hyphen + 1);
                value = value.Substring(0, hyphen);
                // An empty pre-release ("1.0.0-") is rejected here rather than treated as a
                // release.
                if (!IsValidPreRelease(preRelease))
                    return false;
            }

            string[] parts = value.Split('.');
            if (parts.Length < 2 || parts.Length > 4)
                return false;

            var numbers = new int[3]; // missing trailing parts default to 0
            for (int i = 0; i < parts.Length; i++)
            {
                // An empty segment, as in "1..2", fails here because TryParseNumber rejects empty
                // text.
                if (!TryParseNumber(parts[i], out int number))
                    return false;

                if (i < 3)
                    numbers[i] = number;
                // parts[3] (a fourth segment, e.g. "1.2.3.4") is accepted but ignored.
            }

            // ToString of the result is the canonical form (no "v", no build, exactly three
            // numbers) that callers persist and compare.
            version = new SemVer(numbers[0], numbers[1], numbers[2], preRelease);
            return true;
        }

        /// <inheritdoc />
        public int CompareTo(SemVer other)
        {
            int result = Major.CompareTo(other.Major);
            if (result != 0) return result;

            result = Minor.CompareTo(other.Minor);
            if (result != 0) return result;

            result = Patch.CompareTo(other.Patch);
            if (result != 0) return result;

            // A version with a pre-release sorts lower than the same version without one.
            string left = PreRelease;
            string right = other.PreRelease;
            // An empty pre-release on both sides means equal. An empty one on the left alone ranks
            // higher: 1.0.0 > 1.0.0-rc.1.
            if (left.Length == 0) return right.Length == 0 ? 0 : 1;
            if (right.Length == 0) return -1;

            return ComparePreRelease(left, right);
        }

        /// <inheritdoc />
        public bool Equals(SemVer other) => CompareTo(other) == 0;

        /// <inheritdoc />
        public override bool Equals(object? obj) => obj is SemVer other && Equals(other);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + Major;
                hash = hash * 31 + Minor;
                hash = hash * 31 + Patch;
                hash = hash * 31 + PreRelease.GetHashCode();
                return hash;
            }
        }

        /// <summary>Renders the version back to <c>Major.Minor.Patch[-pre]</c>.</summary>
        public override string ToString()
        {
            string core = $"{Major}.{Minor}.{Patch}";
            return PreRelease.Length == 0 ? core : core + "-" + PreRelease;
        }

        /// <summary>Equality operator.</summary>
        public static bool operator ==(SemVer left, SemVer right) => left.CompareTo(right) == 0;

        /// <summary>Inequality operator.</summary>
        public static bool operator !=(SemVer left, SemVer right) => left.CompareTo(right) != 0;

        /// <summary>Less-than operator.</summary>
        public static bool operator <(SemVer left, SemVer right) => left.CompareTo(right) < 0;

        /// <summary>Greater-than operator.</summary>
        public static bool operator >(SemVer left, SemVer right) => left.CompareTo(right) > 0;

        /// <summary>Less-than-or-equal operator.</summary>
        public static bool operator <=(SemVer left, SemVer right) => left.CompareTo(right) <= 0;

        /// <summary>Greater-than-or-equal operator.</summary>
        public static bool operator >=(SemVer left, SemVer right) => left.CompareTo(right) >= 0;

        private static bool TryParseNumber(string text, out int value)
        {
            value = 0;
            // The length check runs first and caps the loop at nine digits, so value stays in int
            // range.
            if (text.Length == 0 || text.Length > MaxDigits)
                return false;

            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                    return false;

                // Only ASCII digits reach this point. c - '0' is therefore 0 to 9.
                value = value * 10 + (c - '0');
            }

            return true;
        }

        private static bool IsValidPreRelease(string pre)
        {
            if (pre.Length == 0)
                return false;

            // Each dot-separated identifier must be non-empty, so "rc..1" and "rc." are rejected.
            foreach (string identifier in pre.Split('.'))
            {
                if (identifier.Length == 0)
                    return false;

                foreach (char c in identifier)
                {
                    bool allowed = (c >= '0' && c <= '9')
                        || (c >= 'a' && c <= 'z')
                        || (c >= 'A' && c <= 'Z')
                        || c == '-';

                    if (!allowed)
                        return false;
                }
            }

            return true;
        }

        private static int ComparePreRelease(string a, string b)
        {
            // Identifiers are compared left to right and the first difference decides: "alpha.2" <
            // "alpha.10" because 2 < 10 numerically.
            string[] left = a.Split('.');
            string[] right = b.Split('.');
            int count = Math.Min(left.Length, right.Length);

            for (int i = 0; i < count; i++)
            {
                int result = CompareIdentifier(left[i], right[i]);
                if (result != 0)
                    return result;
            }

            // A larger set of pre-release fields is higher precedence when all
            // shared fields are equal.
            return left.Length.CompareTo(right.Length);
        }

        private static int CompareIdentifier(string a, string b)
        {
            // IsNumeric returns false for an empty string. Empty identifiers cannot reach here
            // because IsValidPreRelease rejects them.
            bool numericA = IsNumeric(a);
            bool numericB = IsNumeric(b);

            if (numericA && numericB)
            {
                // Compare numerically. Length-first after stripping leading zeros to
                // stay within int range; equal length then compares digit by digit.
                string na = a.TrimStart('0');
                // After the zeros are trimmed, the longer digit string is the larger number.
                // Identifiers of any length compare correctly without parsing, e.g. "0010" vs "9"
                // gives 2 digits vs 1, so "0010" is greater.
                string nb = b.TrimStart('0');

                if (na.Length != nb.Length)
                    return na.Length.CompareTo(nb.Length);

                // Equal length makes ordinal comparison numeric: "19" < "21".
                return Math.Sign(string.CompareOrdinal(na, nb));
            }

            // Numeric identifiers always have lower precedence than alphanumeric ones.
            if (numericA)
                return -1;
            if (numericB)
                return 1;

            // Ordinal comparison is case-sensitive ASCII order, so "RC" < "beta" (uppercase sorts
            // first).
            return Math.Sign(string.CompareOrdinal(a, b));
        }

        private static bool IsNumeric(string text)
        {
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            // An empty string is not numeric even though the loop found no bad character.
            return text.Length > 0;
        }
    }
}
