/*
 * Immutable holder for the values CliArgumentsParser produces; each constructor argument maps to
 * the property of the same name.
 */
namespace Lormetra.UpdateManager.Core
{
    /// <summary>Результат разбора аргументов запуска (см. <see cref="CliArgumentsParser"/>).</summary>
    public sealed class UpdateManagerLaunchOptions
    {
        public UpdateManagerLaunchOptions(UpdateManagerLaunchMode mode, int? revitPid, string installJobPath, UiLanguage? languageOverride, bool isValid)
        {
            Mode = mode;
            RevitPid = revitPid;
            InstallJobPath = installJobPath;
            LanguageOverride = languageOverride;
            IsValid = isValid;
        }

        public UpdateManagerLaunchMode Mode { get; }

        public int? RevitPid { get; }

        public string InstallJobPath { get; }

        public UiLanguage? LanguageOverride { get; }

        /// <summary>
        /// False when --install-batch appeared without a usable path; Mode may still differ if a
        /// later --auto or --manual followed.
        /// </summary>
        public bool IsValid { get; }
    }
}
