/*
 * Holds the current UI language, raises StateChanged when it changes through Apply, and turns
 * string keys into text from the Russian or English catalog. SetEnabled sets the starting language
 * quietly and prefers a stored choice. Apply can also save the choice through the preferences
 * store.
 */
using System;
using System.Globalization;
using AccessPolicy;
using Lormetra.ModelGuard.Core.Localization;

namespace Enforcement;

public sealed class LocalizationManager : ILocalizationService
{
    private readonly UiPreferencesStore _preferences = new UiPreferencesStore(null);

    private UiLanguage _current;

    public UiLanguage Current => _current;

    /// <summary>
    /// Only Russian counts as ready; Localize uses this check to pick the Russian catalog, and
    /// every other language uses English.
    /// </summary>
    public bool IsReady() => _current == UiLanguage.Russian;

    public event EventHandler? StateChanged;

    public void AddStateChanged(EventHandler handler) => StateChanged += handler;

    public void RemoveStateChanged(EventHandler handler) => StateChanged -= handler;

    public void SetEnabled(bool isRussian)
    {
        // A stored preference overrides the argument; the language is neither saved again nor
        // announced, so no StateChanged handlers run.
        var target = _preferences.GetLanguage() ?? (isRussian ? UiLanguage.Russian : UiLanguage.English);
        SetLanguage(target, persist: false, raiseChanged: false);
    }

    public void Apply(UiLanguage language, bool persist = true)
    {
        SetLanguage(language, persist, true);
    }

    public string Localize(string key)
    {
        // Lookup falls back from the chosen catalog to English and then to the key itself, and
        // empty values count as missing.
        var source = IsReady() ? UiStringCatalog.Russian : UiStringCatalog.English;
        if (source.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value))
        {
            return value;
        }

        if (UiStringCatalog.English.TryGetValue(key, out var fallback) && !string.IsNullOrEmpty(fallback))
        {
            return fallback;
        }

        return key;
    }

    public string FormatText(string key, params object?[] args)
    {
        var template = Localize(key);
        try
        {
            // A template whose placeholders do not fit args is returned unformatted instead of
            // throwing.
            return string.Format(CultureInfo.CurrentCulture, template, args);
        }
        catch (FormatException)
        {
            return template;
        }
    }

    private void SetLanguage(UiLanguage language, bool persist, bool raiseChanged)
    {
        _current = language;
        if (persist)
        {
            _preferences.SetLanguage(language);
        }

        if (raiseChanged)
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
