using System;

namespace Lormetra.Segments.Localization;

/// <summary>
/// Язык интерфейса плагина; по умолчанию English.
/// </summary>
public enum PluginLanguage
{
    /// <summary>
    /// Explicit values fix each language's number; English is 0, so it is also the default.
    /// </summary>
    English = 0,
    Russian = 1,
}

/// <summary>
/// Доступ к строкам UI и событию смены языка.
/// </summary>
public interface ILocalizationService
{
    PluginLanguage Language { get; }

    /// <summary>
    /// Strings for the active language; rebind after LanguageChanged, since this value can change.
    /// </summary>
    IPluginStrings Current { get; }

    /// <summary>
    /// Raised when the language changes, so subscribers can refresh texts already shown.
    /// </summary>
    event Action LanguageChanged;

    /// <summary>
    /// persist chooses whether the choice is kept beyond this call or applies only to the current
    /// session.
    /// </summary>
    void SetLanguage(PluginLanguage language, bool persist);
}
