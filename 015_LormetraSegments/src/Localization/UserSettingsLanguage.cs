/*
 * Converts the stored language string to the enum and back; matching is exact and case-sensitive,
 * so any other text, including null, gives null.
 */
namespace Lormetra.Segments.Localization;

public static class UserSettingsLanguage
{
    public static PluginLanguage? Parse(string? language) =>
        language switch
        {
            "Russian" => PluginLanguage.Russian,
            "English" => PluginLanguage.English,
            _ => null
        };

    public static string ToStorage(PluginLanguage language) => language.ToString();
}
