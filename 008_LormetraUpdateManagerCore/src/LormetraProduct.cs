/*
 * Defines the fixed set of Lormetra plugins that the Update Manager knows, with lookups into it.
 * Each LormetraProduct checks its inputs in the constructor and derives the add-in file name, a
 * normalized UpgradeCode and a default manifest URL, so every catalog entry is complete once
 * built. Because the catalog is a static initializer, an invalid entry throws on first use of
 * LormetraProductCatalog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core;

public sealed class LormetraProduct
{
    /// <summary>
    /// Any invalid argument throws, so a constructed product always has a valid name, a non-blank
    /// display name and a parsed GUID.
    /// </summary>
    public LormetraProduct(string pluginName, string displayName, string upgradeCode)
    {
        if (!ManifestLocation.IsValidPluginName(pluginName))
        {
            throw new ArgumentException("Invalid plugin name '" + pluginName + "'.", nameof(pluginName));
        }

        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new ArgumentException("Display name is required.", nameof(displayName));
        }

        if (!Guid.TryParse(upgradeCode, out var g))
        {
            throw new ArgumentException("Invalid UpgradeCode GUID '" + upgradeCode + "'.", nameof(upgradeCode));
        }

        // Builds the default manifest URL from the plugin name alone, passing null as the second
        // argument.
        if (!ManifestLocation.TryBuild(pluginName, null, out var manifest))
        {
            throw new ArgumentException("Cannot build manifest URL for '" + pluginName + "'.", nameof(pluginName));
        }

        PluginName = pluginName;
        DisplayName = displayName.Trim();
        // For example, Lormetra.Segments gets Lormetra.Segments.addin, which is the value
        // TryFindByAddinFileName matches against.
        AddinFileName = pluginName + ".addin";
        // Normalizes any accepted GUID spelling, braced or lower-case, to the hyphenated
        // upper-case form.
        UpgradeCode = g.ToString("D").ToUpperInvariant();
        DefaultManifestUrl = manifest;
    }

    public string PluginName { get; }

    public string DisplayName { get; }

    public string AddinFileName { get; }

    public string UpgradeCode { get; }

    public Uri DefaultManifestUrl { get; }
}

public static class LormetraProductCatalog
{
    /// <summary>
    /// InstallJobValidator accepts only the plugins listed here.
    /// </summary>
    public static IReadOnlyList<LormetraProduct> DefaultProducts { get; } = new[]
    {
        new LormetraProduct(
            "Lormetra.WhyHidden",
            "Lormetra Why Hidden",
            "F8E2A1C3-5D4B-4E92-9F0A-1C7B3E8D2F61"),
        new LormetraProduct(
            "Lormetra.Segments",
            "Lormetra Segments",
            "A3D7F1E8-4C92-4B5A-9E6F-2D8C1A4B7E93"),
        new LormetraProduct(
            "Lormetra.WhatsChanged",
            "Lormetra WhatsChanged",
            "B0E4E2CE-E9AE-40B9-9147-2A23435FF6D8"),
        new LormetraProduct(
            "Lormetra.ModelGuard",
            "Lormetra Model Guard",
            "B7E4C2A1-9F3D-4A8E-B1C6-5D2E8F0A3B74"),
    };

    public static bool TryFindByPluginName(string? pluginName, [NotNullWhen(true)] out LormetraProduct? product)
    {
        product = null;
        if (string.IsNullOrWhiteSpace(pluginName))
        {
            return false;
        }

        foreach (var p in DefaultProducts)
        {
            // Input is trimmed and compared ignoring case, so " lormetra.whyhidden " finds
            // Lormetra.WhyHidden; the first match wins.
            if (string.Equals(p.PluginName, pluginName!.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                product = p;
                return true;
            }
        }

        return false;
    }

    public static bool TryFindByAddinFileName(string? fileName, [NotNullWhen(true)] out LormetraProduct? product)
    {
        product = null;
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }

        // Uses the same linear search as TryFindByPluginName, but against the derived .addin file
        // name.
        foreach (var p in DefaultProducts)
        {
            if (string.Equals(p.AddinFileName, fileName!.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                product = p;
                return true;
            }
        }

        return false;
    }
}
