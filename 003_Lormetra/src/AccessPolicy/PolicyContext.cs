/*
 * Turns policy names and modes into display text, routing text lookups through Resolve: the
 * optional CustomTranslator first, then the English catalog, then the raw key. CustomTranslator is
 * shared static state, so setting it affects all later translations.
 */
using System.Collections.Generic;
using Lormetra.ModelGuard.Core.Policies;
using Localization;
using Lormetra.ModelGuard.Core.Localization;

namespace AccessPolicy;

public static class PolicyContext
{
    public static ILocalizationService CustomTranslator { get; set; }

    public static string Translate(string name)
        => Localizer.TranslatePolicyName(name, Resolve);

    public static string TranslateDirect(string name)
        => Localizer.TranslatePolicyNameOrEmpty(name, Resolve);

    /// <summary>
    /// Uses true for reasonRequired, so it matches Translate(mode, true).
    /// </summary>
    public static string Translate(PolicyMode mode)
        => Localizer.GetModeLabel(mode, true, Resolve);

    public static string Translate(PolicyMode mode, bool reasonRequired)
        => Localizer.GetModeLabel(mode, reasonRequired, Resolve);

    /// <summary>
    /// Any mode not listed, including values outside the enum, gets the default entry.
    /// </summary>
    public static string GetModeColor(PolicyMode mode)
        => mode switch
        {
            PolicyMode.Disabled => StringTable.Text99(),
            PolicyMode.Justify => StringTable.Text100(),
            PolicyMode.StrictBlock => StringTable.Text101(),
            _ => StringTable.Text102(),
        };

    /// <summary>
    /// Builds a new array on each call, in the fixed order Disabled, Justify, StrictBlock.
    /// </summary>
    public static IReadOnlyList<PolicyModeOption> GetModeOptions()
    {
        return new[]
        {
            new PolicyModeOption(PolicyMode.Disabled, Translate(PolicyMode.Disabled)),
            new PolicyModeOption(PolicyMode.Justify, Translate(PolicyMode.Justify)),
            new PolicyModeOption(PolicyMode.StrictBlock, Translate(PolicyMode.StrictBlock)),
        };
    }

    /// <summary>
    /// Overwrites DisplayName on the given objects in place, always with the reasonRequired = true
    /// label.
    /// </summary>
    public static void ApplyDisplayNames(IReadOnlyList<PolicyModeOption> options)
    {
        foreach (var option in options)
        {
            option.DisplayName = Translate(option.Mode);
        }
    }

    private static string Resolve(string key)
    {
        string text = CustomTranslator?.Localize(key);
        // No translator, or a null result from it, falls through to the English catalog.
        if (text == null)
        {
            if (!UiStringCatalog.English.TryGetValue(key, out var value))
            {
                // An unknown key comes back unchanged, so a missing entry "X" displays as "X".
                return key;
            }
            text = value;
        }
        return text;
    }
}
