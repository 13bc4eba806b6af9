using System;
using Lormetra.ModelGuard.Core.Localization;

namespace AccessPolicy;

/// <summary>
/// Provides the current UI language and localized texts.
/// </summary>
public interface ILocalizationService
{
    /// <summary>
    /// Gets the current UI language.
    /// </summary>
    UiLanguage Current { get; }

    /// <summary>
    /// Gets a value indicating whether the current language is Russian.
    /// </summary>
    bool IsReady();

    /// <summary>
    /// Adds or removes a handler called when the language changes.
    /// </summary>
    void AddStateChanged(EventHandler handler);

    void RemoveStateChanged(EventHandler handler);

    /// <summary>
    /// Sets the starting language: the saved preference, else Russian when isRussian is true.
    /// </summary>
    /// <param name="isRussian">Whether the host runs in Russian.</param>
    void SetEnabled(bool isRussian);

    /// <summary>
    /// Applies a UI language.
    /// </summary>
    /// <param name="language">Language to apply.</param>
    /// <param name="persist">Whether the choice is saved.</param>
    void Apply(UiLanguage language, bool persist = true);

    /// <summary>
    /// Returns the localized text for a key.
    /// </summary>
    /// <param name="key">Text key.</param>
    /// <returns>Localized text.</returns>
    string Localize(string key);

    /// <summary>
    /// Returns the localized text for a key, formatted with the given arguments.
    /// </summary>
    /// <param name="key">Text key.</param>
    /// <param name="args">Format arguments.</param>
    /// <returns>Formatted localized text.</returns>
    string FormatText(string key, params object[] args);
}
