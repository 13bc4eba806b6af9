/*
 * Picks the plugin language when constructed, taking the saved user setting first and the
 * operating system's UI culture second, and serves the matching string set. Each switch also
 * updates RalDisplayLanguage.Current, can save the choice, and then raises LanguageChanged.
 */
using System.Globalization;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Localization;

public sealed class LocalizationService : ILocalizationService
{
    private readonly IUserSettingsStore _userSettingsStore;
    private readonly EnglishPluginStrings _english = new();
    private readonly RussianPluginStrings _russian = new();

    public LocalizationService(IUserSettingsStore userSettingsStore)
    {
        _userSettingsStore = userSettingsStore;
        // A null parse result falls back to the UI culture: "ru-RU" gives Russian and "de-DE"
        // gives English.
        Language = UserSettingsLanguage.Parse(_userSettingsStore.Load().Language) ?? DetectSystemLanguage();
        ApplyRalDisplayLanguage(Language);
    }

    public PluginLanguage Language { get; private set; }

    /// <summary>
    /// Any language other than Russian uses the English strings.
    /// </summary>
    public IPluginStrings Current => Language == PluginLanguage.Russian ? _russian : _english;

    public event Action? LanguageChanged;

    public void SetLanguage(PluginLanguage language, bool persist)
    {
        // Returning early on an unchanged language skips saving and the event.
        if (Language == language)
            return;

        Language = language;
        ApplyRalDisplayLanguage(language);

        if (persist)
        {
            // Reloads the current settings so the save writes them back with only the language
            // replaced.
            _userSettingsStore.Save(_userSettingsStore.Load().WithLanguage(UserSettingsLanguage.ToStorage(language)));
        }

        // Raised last, so handlers see the updated Language and Current.
        LanguageChanged?.Invoke();
    }

    private static void ApplyRalDisplayLanguage(PluginLanguage language)
    {
        RalDisplayLanguage.Current = language == PluginLanguage.Russian ? RalNameLanguage.Russian : RalNameLanguage.English;
    }

    internal static PluginLanguage DetectSystemLanguage()
    {
        var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return string.Equals(culture, "ru", StringComparison.OrdinalIgnoreCase)
            ? PluginLanguage.Russian
            : PluginLanguage.English;
    }
}
