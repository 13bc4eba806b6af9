using System;

namespace Lormetra.Updater;

/// <summary>
/// A pragmatic semantic version: <c>Major.Minor.Patch[-PreRelease]</c>.
/// </summary>
public readonly struct SemVer : IComparable<SemVer>, IEquatable<SemVer> {
	// Version text longer than this is rejected.
	private const int MaxTextLength = 64;

	// Guards against decimal overflow in the segment arithmetic.
	private const int MaxDigits = 9;

	private readonly string _preRelease;

	/// <summary>
	/// An empty pre-release is stored as null so that default(SemVer) and a parsed stable version
	/// compare and hash alike.
	/// </summary>
	private SemVer(int major, int minor, int patch, string preRelease) {
		Major = major;
		Minor = minor;
		Patch = patch;
		_preRelease = string.IsNullOrEmpty(preRelease) ? null : preRelease;
	}

	public int Major { get; }

	public int Minor { get; }

	public int Patch { get; }

	/// <summary>The pre-release suffix without the leading dash; empty for a stable version.</summary>
	public string PreRelease => _preRelease ?? string.Empty;

	/// <summary>
	/// Parses a version string. Tolerates a leading <c>v</c>, a missing patch segment
	/// (<c>"2.1"</c> == <c>2.1.0</c>), a fourth segment (ignored) and build metadata (ignored).
	/// </summary>
	/// <param name="text">The version text.</param>
	/// <param name="version">The parsed version, or default when invalid.</param>
	/// <returns>True when parsed.</returns>
	public static bool TryParse(string text, out SemVer version) {
		version = default;
		if (text == null) {
			return false;
		}

		string body = text.Trim();
		if (body.Length == 0 || body.Length > MaxTextLength) {
			return false;
		}

		// Only one leading v is stripped, so "vv1.0" fails on the numeric segment.
		if (body[0] == 'v' || body[0] == 'V') {
			body = body.Substring(1);
		}

		// Build metadata carries no precedence in SemVer; drop it.
		int plus = body.IndexOf('+');
		// Build metadata is cut before the dash search, so a dash inside metadata never becomes a
		// pre-release.
		if (plus >= 0) {
			body = body.Substring(0, plus);
		}

		string pre = null;
		int dash = body.IndexOf('-');
		// The first dash splits core from pre-release; later dashes stay in the identifier, as
		// SemVer allows.
		if (dash >= 0) {
			pre = body.Substring(dash + 1);
			body = body.Substring(0, dash);
			if (!IsValidPreRelease(pre)) {
				return false;
			}
		}

		string[] segments = body.Split('.');
		if (segments.Length < 2 || segments.Length > 4) {
			return false;
		}

		int[] numbers = new int[3];
		for (int i = 0; i < segments.Length; i++) {
			if (!TryParseNumber(segments[i], out int value)) {
				return false;
			}

			if (i < 3) {
				numbers[i] = value;
			}
		}

		version = new SemVer(numbers[0], numbers[1], numbers[2], pre);
		return true;
	}

	public int CompareTo(SemVer other) {
		int result = Major.CompareTo(other.Major);
		if (result != 0) {
			return result;
		}

		result = Minor.CompareTo(other.Minor);
		if (result != 0) {
			return result;
		}

		result = Patch.CompareTo(other.Patch);
		if (result != 0) {
			return result;
		}

		string left = PreRelease;
		string right = other.PreRelease;
		// A stable version outranks any pre-release of the same core: 1.0.0 > 1.0.0-rc.1.
		if (left.Length == 0) {
			return right.Length == 0 ? 0 : 1;
		}

		if (right.Length == 0) {
			return -1;
		}

		return ComparePreRelease(left, right);
	}

	public bool Equals(SemVer other) => CompareTo(other) == 0;

	public override bool Equals(object obj) => obj is SemVer other && Equals(other);

	/// <summary>
	/// Hashes the same fields CompareTo uses, so values that compare equal also hash equal.
	/// </summary>
	public override int GetHashCode() {
		unchecked {
			int hash = 17;
			hash = (hash * 31) + Major;
			hash = (hash * 31) + Minor;
			hash = (hash * 31) + Patch;
			hash = (hash * 31) + PreRelease.GetHashCode();
			return hash;
		}
	}

	public override string ToString() {
		string core = Major + "." + Minor + "." + Patch;
		return PreRelease.Length == 0 ? core : core + "-" + PreRelease;
	}

	public static bool operator ==(SemVer left, SemVer right) => left.CompareTo(right) == 0;

	public static bool operator !=(SemVer left, SemVer right) => left.CompareTo(right) != 0;

	public static bool operator <(SemVer left, SemVer right) => left.CompareTo(right) < 0;

	public static bool operator >(SemVer left, SemVer right) => left.CompareTo(right) > 0;

	public static bool operator <=(SemVer left, SemVer right) => left.CompareTo(right) <= 0;

	public static bool operator >=(SemVer left, SemVer right) => left.CompareTo(right) >= 0;

	// ----- internals -----

	private static bool TryParseNumber(string text, out int value) {
		value = 0;
		// Nine digits cap a segment at 999,999,999, below int.MaxValue, so the multiply-add cannot
		// overflow.
		if (text.Length == 0 || text.Length > MaxDigits) {
			return false;
		}

		foreach (char ch in text) {
			if (ch < '0' || ch > '9') {
				return false;
			}

			value = (value * 10) + (ch - '0');
		}

		return true;
	}

	/// <summary>True when the pre-release part consists of dot-separated, non-empty identifiers.</summary>
	private static bool IsValidPreRelease(string pre) {
		if (pre.Length == 0) {
			return false;
		}

		// Split keeps empty entries, so "rc..1" or a trailing dot yields an empty identifier and
		// is rejected.
		foreach (string identifier in pre.Split('.')) {
			if (identifier.Length == 0) {
				return false;
			}

			foreach (char ch in identifier) {
				bool ok = (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'z') ||
					(ch >= 'A' && ch <= 'Z') || ch == '-';
				if (!ok) {
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>SemVer pre-release precedence: numeric identifiers sort below alphanumeric ones.</summary>
	private static int ComparePreRelease(string left, string right) {
		string[] a = left.Split('.');
		string[] b = right.Split('.');
		// Example: "alpha.1" vs "alpha.1.2" tie on the first two identifiers, then the longer
		// wins.
		int count = Math.Min(a.Length, b.Length);
		for (int i = 0; i < count; i++) {
			int result = CompareIdentifier(a[i], b[i]);
			if (result != 0) {
				return result;
			}
		}

		// A longer pre-release of otherwise-equal prefix ranks higher.
		return a.Length.CompareTo(b.Length);
	}

	private static int CompareIdentifier(string left, string right) {
		bool leftNumeric = IsNumeric(left);
		bool rightNumeric = IsNumeric(right);
		if (leftNumeric && rightNumeric) {
			// Compare numerically without converting potentially large values: strip
			// leading zeros, then shorter significant digit strings are smaller.
			string a = left.TrimStart('0');
			// Example: "007" and "10" become "7" and "10"; the shorter digit string is smaller, so
			// 7 < 10 with no int parse. An all-zero identifier trims to empty and sorts lowest.
			string b = right.TrimStart('0');
			return a.Length == b.Length ? Math.Sign(string.CompareOrdinal(a, b)) : a.Length.CompareTo(b.Length);
		}

		if (leftNumeric) {
			return -1;
		}

		if (rightNumeric) {
			return 1;
		}

		return Math.Sign(string.CompareOrdinal(left, right));
	}

	private static bool IsNumeric(string text) {
		foreach (char ch in text) {
			if (ch < '0' || ch > '9') {
				return false;
			}
		}

		// An empty string is not numeric, so it falls through to the ordinal comparison.
		return text.Length > 0;
	}
}
