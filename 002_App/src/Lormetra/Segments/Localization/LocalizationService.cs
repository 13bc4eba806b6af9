/*
 * Picks the plugin's language, serves the matching string set and keeps the static
 * RalDisplayLanguage.Current in step with it. At construction the stored setting is used, or the
 * OS UI culture if there is none. SetLanguage switches the language, optionally saves it, then
 * raises LanguageChanged.
 */
using System;
using System.Globalization;
using System.Windows;
using Lormetra.Segments.Composition;
using Lormetra.Segments.Core;
using Lormetra.Segments.Storage;
using Model;

namespace Lormetra.Segments.Localization;

public sealed class LocalizationService : ILocalizationService
{
    private readonly ISettingsProvider _userSettingsStore;
    private readonly EnglishPluginStrings _english = new();
    private readonly RussianPluginStrings _russian = new();

    public LocalizationService(ISettingsProvider userSettingsStore)
    {
        _userSettingsStore = userSettingsStore;
        // When Parse yields null, the current UI culture decides instead.
        Language = UserSettingsLanguage.Parse(_userSettingsStore.GetSettings().Language)
            ?? DetectSystemLanguage();
        ApplyRalDisplayLanguage(Language);
    }

    public PluginLanguage Language { get; private set; }

    public IPluginStrings Current => Language == PluginLanguage.Russian ? _russian : _english;

    public event Action? LanguageChanged;

    public void SetLanguage(PluginLanguage language, bool persist)
    {
        // Choosing the current language again saves nothing and raises no event.
        if (Language == language)
            return;

        Language = language;
        ApplyRalDisplayLanguage(language);
        if (persist)
        {
            // Re-reads the stored settings and replaces only the language, so other saved values
            // are kept.
            _userSettingsStore.SetSettings(
                _userSettingsStore.GetSettings().WithLanguage(UserSettingsLanguage.ToStorage(language)));
        }

        // Raised last, so handlers already see the new Current and RalDisplayLanguage.
        LanguageChanged?.Invoke();
    }

    private static void ApplyRalDisplayLanguage(PluginLanguage language)
    {
        RalDisplayLanguage.Current = language == PluginLanguage.Russian
            ? RalNameLanguage.Russian
            : RalNameLanguage.English;
    }

    internal static PluginLanguage DetectSystemLanguage()
    {
        // Any culture with the two-letter code "ru", such as ru-RU, gives Russian; every other
        // culture gives English.
        return string.Equals(
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
            "ru",
            StringComparison.OrdinalIgnoreCase)
            ? PluginLanguage.Russian
            : PluginLanguage.English;
    }
}
