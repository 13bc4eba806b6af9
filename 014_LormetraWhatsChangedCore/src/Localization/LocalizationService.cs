/*
 * Holds the active interface language and hands out the matching string set. Both English and
 * Russian sets are created once per service and reused. The language is read from the user
 * settings store in the constructor and afterwards changes only through SetLanguage, which can
 * write it back and raises LanguageChanged so open windows can reread Current.
 */
using Lormetra.WhatsChanged.Core.Models;
using Lormetra.WhatsChanged.Infrastructure;

namespace Lormetra.WhatsChanged.Core.Localization
{
    /// Публичная обёртка сервиса локализации для всех компонентов плагина.
    public sealed class LocalizationService : ILocalizationService
    {
        private readonly UserSettingsStore _userSettingsStore;
        /// <summary>
        /// Created once with the service and returned on every Current read, never rebuilt.
        /// </summary>
        private readonly EnglishPluginStrings _english = new EnglishPluginStrings();
        private readonly RussianPluginStrings _russian = new RussianPluginStrings();

        /// Создаёт локализацию с текущим языком из настроек текущего пользователя.
        public LocalizationService(UserSettingsStore userSettingsStore)
        {
            _userSettingsStore = userSettingsStore;
            // Read only here; later edits to the stored settings do not reach Language except
            // through SetLanguage.
            Language = _userSettingsStore.Load().Language;
        }

        /// Текущий активный язык интерфейса.
        public PluginLanguage Language { get; private set; }

        /// Текущий набор строк для активного языка.
        public IPluginStrings Current => Language == PluginLanguage.Russian ? _russian : _english;

        /// Событие изменения языка для открытых окон.
        public event System.Action LanguageChanged;

        /// Меняет язык интерфейса на лету.
        public void SetLanguage(PluginLanguage language, bool persist)
        {
            // Selecting the current language is a no-op: nothing is saved and no event fires.
            if (Language == language) return;
            Language = language;
            if (persist)
            {
                // Reloads the stored settings and copies each field into a new object so that the
                // saved settings differ only in Language.
                var current = _userSettingsStore.Load();
                _userSettingsStore.Save(new UserSettings
                {
                    AlwaysFocusIn3D = current.AlwaysFocusIn3D,
                    ColorHostChangesOnView = current.ColorHostChangesOnView,
                    HideDerivativeProperties = current.HideDerivativeProperties,
                    MovementToleranceMm = current.MovementToleranceMm,
                    ConfirmUpdateReferencePoint = current.ConfirmUpdateReferencePoint,
                    AutoAcceptHostOnSave = current.AutoAcceptHostOnSave,
                    AutoScanOnDocumentOpen = current.AutoScanOnDocumentOpen,
                    UpdateChecksEnabled = current.UpdateChecksEnabled,
                    Language = language
                });
            }
            // Raised after Language is updated, with or without persisting, so handlers reading
            // Current get the new set.
            LanguageChanged?.Invoke();
        }
    }
}
