/*
 * Builds SHA-256 hex fingerprints of parameter sets and of element geometry. Equal inputs give
 * equal strings that can be compared between scans.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using Lormetra.WhatsChanged.Core.Interfaces;

namespace Lormetra.WhatsChanged.Core;

public sealed class FingerprintService : IFingerprintService
{
    public string ComputeParameterFingerprint(IEnumerable<(string name, string value)> parameters)
    {
        // Unnamed parameters are dropped and names are sorted ordinally, so the input order does
        // not matter. Values are canonicalized, then pairs are joined as name=value with "|".
        var sorted = parameters
            .Where(p => !string.IsNullOrEmpty(p.name))
            .OrderBy(p => p.name, StringComparer.Ordinal)
            .Select(p => $"{p.name}={ParameterCanonicalizer.CanonicalizeForCompare(p.value)}");
        return HashHelper.Sha256Hex(string.Join("|", sorted));
    }

    public string ComputeParameterFingerprint(IReadOnlyDictionary<string, string> parameters)
        => ComputeParameterFingerprint(parameters.Select(kv => (kv.Key, kv.Value)));

    public string ComputeGeometryFingerprint(
        double minX, double minY, double minZ,
        double maxX, double maxY, double maxZ,
        double locX, double locY, double locZ,
        double rotation)
    {
        // Rounding to three decimals with the invariant culture turns 1.0004 and 1.0 into the same
        // text, "1", so tiny floating-point noise leaves the hash unchanged.
        string F(double v) => Math.Round(v, 3).ToString(CultureInfo.InvariantCulture);
        var raw = string.Join("|", F(minX), F(minY), F(minZ), F(maxX), F(maxY), F(maxZ),
                              F(locX), F(locY), F(locZ), F(rotation));
        return HashHelper.Sha256Hex(raw);
    }
}
