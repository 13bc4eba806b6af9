/*
 * Languages that ILocalizationService.SetLanguage can switch to.
 */
namespace Lormetra.WhatsChanged.Core.Localization
{
    public enum PluginLanguage
    {
        English,
        Russian,
    }
}
