/*
 * Builds the msiexec argument string for one package. It holds a quoted MSI path and log path,
 * passive no-restart flags, one INSTALL_REVIT property and one ADDLOCAL feature per Revit year,
 * and the agent-mode switch. Invalid input throws ArgumentException, which CreateJob relies on to
 * reject a package before its job is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lormetra.UpdateManager.Core;

/// <summary>
/// Builds deterministic msiexec command-line fragments for Lormetra product MSIs.
/// </summary>
public static class MsiArgumentBuilder
{
    /// <summary>
    /// Example: <c>/i "C:\path\Lormetra.WhyHidden-v1.5.1.msi" /passive /norestart /l*v "C:\path\install.log" INSTALL_REVIT2023=1 ADDLOCAL=MainProduct,FeatureRevit2023 LORMETRA_AGENT_MODE=0</c>
    /// </summary>
    public static string BuildInstallArguments(
        string msiPath,
        string logPath,
        IReadOnlyList<string> targetRevitYears,
        bool agentModePresent)
    {
        var msi = ValidatePathArgument(msiPath, ".msi", nameof(msiPath));
        var log = ValidatePathArgument(logPath, null, nameof(logPath));
        if (targetRevitYears == null || targetRevitYears.Count == 0)
        {
            throw new ArgumentException("At least one target Revit year must be specified.", nameof(targetRevitYears));
        }

        // Years must be four ASCII digits. The sorted set removes duplicates and fixes the order,
        // so the same input always gives the same string.
        var years = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var raw in targetRevitYears)
        {
            var y = raw?.Trim();
            if (y == null || y.Length != 4 || !y.All(c => c >= '0' && c <= '9'))
            {
                throw new ArgumentException("Invalid Revit year '" + raw + "'.", nameof(targetRevitYears));
            }

            years.Add(y);
        }

        var sb = new StringBuilder();
        // Paths are wrapped in quotes; ValidatePathArgument has already rejected quote and
        // line-break characters that would end the quoted value early.
        sb.Append("/i \"").Append(msi).Append("\" /passive /norestart /l*v \"").Append(log).Append('"');
        foreach (var y in years)
        {
            sb.Append(" INSTALL_REVIT").Append(y).Append("=1");
        }

        // For ["2024", "2023"] without Agent Mode the result ends in INSTALL_REVIT2023=1
        // INSTALL_REVIT2024=1 ADDLOCAL=MainProduct,FeatureRevit2023,FeatureRevit2024
        // LORMETRA_AGENT_MODE=0.
        sb.Append(" ADDLOCAL=MainProduct");
        foreach (var y in years)
        {
            sb.Append(",FeatureRevit").Append(y);
        }

        // With Agent Mode the feature is appended to the ADDLOCAL list and no LORMETRA_AGENT_MODE
        // property is written.
        if (agentModePresent)
        {
            sb.Append(",FeatureAgentMode");
        }
        else
        {
            // Disable optional agent integration when Agent Mode is not installed.
            sb.Append(" LORMETRA_AGENT_MODE=0");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns the trimmed path. Only the MSI path has an extension requirement; the log path may
    /// have any ending.
    /// </summary>
    private static string ValidatePathArgument(string? path, string? expectedExtension, string paramName)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("Path is required.", paramName);
        }

        var p = path!.Trim();
        if (p.IndexOfAny(new[] { '"', '\r', '\n', '\0' }) >= 0)
        {
            throw new ArgumentException("Path contains disallowed command-line characters.", paramName);
        }

        if (expectedExtension != null && !p.EndsWith(expectedExtension, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Path must end with '" + expectedExtension + "'.", paramName);
        }

        return p;
    }
}
