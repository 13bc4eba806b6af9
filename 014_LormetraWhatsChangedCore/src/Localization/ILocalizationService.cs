/*
 * Exposes the active language and its IPluginStrings, an event for language changes, and a setter
 * with a persist flag.
 */
using System;

namespace Lormetra.WhatsChanged.Core.Localization
{
    public interface ILocalizationService
    {
        PluginLanguage Language { get; }
        IPluginStrings Current { get; }
        event Action LanguageChanged;
        void SetLanguage(PluginLanguage language, bool persist);
    }
}
