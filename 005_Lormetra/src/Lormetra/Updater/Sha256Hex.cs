using System;
using System.Diagnostics.CodeAnalysis;

namespace Lormetra.Updater;

/// <summary>
/// Normalizes and validates lowercase-comparable SHA-256 hex digests.
/// </summary>
public static class Sha256Hex {
	/// <summary>SHA-256 produces a 32-byte digest, i.e. 64 hex characters.</summary>
	public const int HexLength = 64;

	/// <summary>
	/// Trims and lower-cases <paramref name="raw"/> and accepts it only when it is exactly
	/// 64 hex characters.
	/// </summary>
	/// <param name="raw">The candidate digest text.</param>
	/// <param name="normalized">The normalized digest, or null when invalid.</param>
	/// <returns>True when the digest is valid.</returns>
	public static bool TryNormalize(string raw, [NotNullWhen(true)] out string normalized) {
		normalized = null;
		// Null, empty and whitespace-only input all fail before any trimming.
		if (string.IsNullOrWhiteSpace(raw)) {
			return false;
		}

		string trimmed = raw.Trim();
		if (trimmed.Length != HexLength) {
			return false;
		}

		// Lower-casing first lets the check accept only 0-9 and a-f, so upper-case input
		// normalizes to one form for ordinal comparison.
		string lower = trimmed.ToLowerInvariant();
		foreach (char ch in lower) {
			bool isDigit = ch >= '0' && ch <= '9';
			bool isLetter = ch >= 'a' && ch <= 'f';
			if (!isDigit && !isLetter) {
				return false;
			}
		}

		normalized = lower;
		return true;
	}
}
