/*
 * Holds all UpdateManager text in two fixed sets, English and Russian, which CreateEnglish and
 * CreateRussian build once and which are exposed as the static En and Ru instances.
 * DetectDefaultLanguage picks a UiLanguage from an explicit override or from a culture, and For
 * maps that language to the matching set. Plain labels are init-only strings. Texts that depend on
 * counts are delegates that build the sentence from numbers passed in at call time. Because every
 * member is required, adding a member compiles only once both factories set it.
 */
using System;
using System.Globalization;

namespace Lormetra.UpdateManager.Core;

/// <summary>UpdateManager UI language.</summary>
public enum UiLanguage
{
    /// <summary>
    /// English is the fallback: it is chosen for any culture that is not Russian, and For returns
    /// it for any value other than Ru.
    /// </summary>
    En,
    Ru,
}

/// <summary>UI and dialog copy for UpdateManager.</summary>
public sealed class UpdateManagerStrings
{
    /// <summary>
    /// Each instance is built once when the type is first used and is shared by every caller; its
    /// init-only members cannot change afterwards.
    /// </summary>
    public static UpdateManagerStrings En { get; } = CreateEnglish();
    public static UpdateManagerStrings Ru { get; } = CreateRussian();

    /// <summary>
    /// Resolves the UI language from an explicit override, or falls back to the thread's
    /// <see cref="CultureInfo.CurrentUICulture"/>: Russian for ru locales, English otherwise.
    /// </summary>
    public static UiLanguage DetectDefaultLanguage(UiLanguage? overrideLanguage, CultureInfo? uiCulture = null)
    {
        // An override wins even over a Russian culture: override En with culture ru-RU gives En.
        if (overrideLanguage is not null)
        {
            return overrideLanguage.Value;
        }

        // Only the two-letter language code is checked, so ru-RU and ru-UA both give Ru, while
        // uk-UA and en-US give En.
        var culture = uiCulture ?? CultureInfo.CurrentUICulture;
        return string.Equals(culture.TwoLetterISOLanguageName, "ru", StringComparison.OrdinalIgnoreCase)
            ? UiLanguage.Ru
            : UiLanguage.En;
    }

    /// <summary>Strings for the requested <see cref="UiLanguage"/>.</summary>
    public static UpdateManagerStrings For(UiLanguage language)
        => language == UiLanguage.Ru ? Ru : En;

    /// <summary>
    /// Every property is required, so an object initializer that leaves one out fails to compile; a
    /// new property has to be set in both CreateEnglish and CreateRussian.
    /// </summary>
    public required string WindowTitle { get; init; }
    public required string HeaderSubtitleChecking { get; init; }
    public required string CheckingMessage { get; init; }
    public required string UpToDateTitle { get; init; }
    public required string UpToDateSubtitle { get; init; }
    public required string MandatoryBadge { get; init; }
    public required string MandatoryTooltip { get; init; }
    public required string SkipVersionButton { get; init; }
    public required string ManualDownloadButton { get; init; }
    public required string ManualDownloadHint { get; init; }
    public required string RevitYearsPrefix { get; init; }
    public required string ReleaseDatePrefix { get; init; }
    public required string UpdateSelectedButton { get; init; }
    public required string CheckAgainButton { get; init; }
    public required string CloseButton { get; init; }
    public required string CancelButton { get; init; }
    public required string CheckNowButton { get; init; }
    public required string ContinueAnywayButton { get; init; }
    public required string UacCancelledMessage { get; init; }
    public required string DownloadingTitle { get; init; }
    public required string WaitingRevitTitle { get; init; }
    public required string WaitingRevitSubtitle { get; init; }
    public required string ClaudeWarningTitle { get; init; }
    public required string ClaudeWarningMessage { get; init; }
    public required string InstallWindowTitle { get; init; }
    public required string InstallRunningSubtitle { get; init; }
    public required string OpenLogButton { get; init; }
    public required string InvalidJobError { get; init; }
    public required string InstallRefusedError { get; init; }

    public required string StatusPending { get; init; }
    public required string StatusDownloading { get; init; }
    public required string StatusVerifying { get; init; }
    public required string StatusVerified { get; init; }
    public required string StatusInstalling { get; init; }
    public required string StatusInstalled { get; init; }
    public required string StatusRebootRequired { get; init; }
    public required string StatusCancelled { get; init; }
    public required string StatusFailed { get; init; }
    public required string StatusAnotherInstallInProgress { get; init; }
    public required string StatusVerificationFailed { get; init; }

    /// <summary>
    /// Count-dependent texts are functions, so the choice of plural form and word order stays
    /// inside each language's set and callers pass only numbers.
    /// </summary>
    public required Func<int, string> FormatUpdatesCount { get; init; }
    public required Func<int, string> FormatUpToDateCountNote { get; init; }
    public required Func<int, string> FormatPartialFailuresWarning { get; init; }
    public required Func<int, string> FormatSelectedAction { get; init; }
    public required Func<int, string> FormatOpenRevitCount { get; init; }
    /// <summary>
    /// Arguments in order: succeeded count, failed count, cancelled count, and a restart flag; the
    /// flag affects the text only when nothing failed and nothing was cancelled.
    /// </summary>
    public required Func<int, int, int, bool, string> FormatSummaryBanner { get; init; }

    /// <summary>
    /// Most English count texts branch on exactly 1: FormatUpdatesCount(1) gives "1 update
    /// available" and FormatUpdatesCount(3) gives "3 updates available". FormatSelectedAction
    /// branches on 0 and then shows the bare button label.
    /// </summary>
    private static UpdateManagerStrings CreateEnglish() => new()
    {
        WindowTitle = "Lormetra Plugin Updates",
        HeaderSubtitleChecking = "Checking Lormetra plugin releases...",
        CheckingMessage = "Checking installed Lormetra plugins in ProgramData and fetching manifests...",
        UpToDateTitle = "All installed Lormetra plugins are up to date",
        UpToDateSubtitle = "No pending updates were found for your MSI-installed Lormetra plugins.",
        MandatoryBadge = "Required update",
        MandatoryTooltip = "This update is critical or below the minimum supported version and cannot be skipped.",
        SkipVersionButton = "Skip this version",
        ManualDownloadButton = "Download in browser",
        ManualDownloadHint = "Automatic install requires a SHA-256 checksum in the manifest.",
        RevitYearsPrefix = "Revit:",
        ReleaseDatePrefix = "Released:",
        UpdateSelectedButton = "Update selected",
        CheckAgainButton = "Check again",
        CloseButton = "Close",
        CancelButton = "Cancel",
        CheckNowButton = "Check now",
        ContinueAnywayButton = "Continue install",
        UacCancelledMessage = "Administrator permission (UAC) was cancelled. No changes were made.",
        DownloadingTitle = "Downloading and verifying installers...",
        WaitingRevitTitle = "Please close Autodesk Revit to continue",
        WaitingRevitSubtitle = "Save your models and close all Revit windows. Installation will continue automatically once Revit exits.",
        ClaudeWarningTitle = "Claude is running (Lormetra.Mcp.Adapter)",
        ClaudeWarningMessage = "claude.exe is currently open. Closing Claude before installation avoids a pending reboot for the shared AI MCP adapter.",
        InstallWindowTitle = "Installing Lormetra Updates",
        InstallRunningSubtitle = "Verifying package signatures and running Windows Installer...",
        OpenLogButton = "Open log",
        InvalidJobError = "The installation job file is missing or invalid.",
        InstallRefusedError = "Installation was blocked by a safety check.",
        StatusPending = "Waiting...",
        StatusDownloading = "Downloading...",
        StatusVerifying = "Verifying SHA-256 and signature...",
        StatusVerified = "Verified",
        StatusInstalling = "Installing MSI...",
        StatusInstalled = "Installed",
        StatusRebootRequired = "Installed (restart required)",
        StatusCancelled = "Cancelled",
        StatusFailed = "Failed",
        StatusAnotherInstallInProgress = "Another Windows Installer setup is in progress (1618).",
        StatusVerificationFailed = "Security check failed (SHA-256 or Lormetra signature mismatch).",
        FormatUpdatesCount = n => n == 1 ? "1 update available" : $"{n} updates available",
        FormatUpToDateCountNote = n => n == 1
            ? "1 other installed plugin is up to date."
            : $"{n} other installed plugins are up to date.",
        FormatPartialFailuresWarning = n => n == 1
            ? "Could not check 1 plugin (network or manifest error)."
            : $"Could not check {n} plugins (network or manifest error).",
        FormatSelectedAction = n => n == 0 ? "Update selected" : $"Update selected ({n})",
        FormatOpenRevitCount = n => n == 1
            ? "1 Revit process is running:"
            : $"{n} Revit processes are running:",
        FormatSummaryBanner = (ok, fail, cancel, reboot) =>
        {
            // No failures and no cancellations: (3, 0, 0, true) gives "Updated 3 plugin(s). A
            // Windows restart is required to finish." and (3, 0, 0, false) gives "Successfully
            // updated 3 plugin(s)."
            if (fail == 0 && cancel == 0)
            {
                return reboot
                    ? $"Updated {ok} plugin(s). A Windows restart is required to finish."
                    : $"Successfully updated {ok} plugin(s).";
            }

            // Cancellations without failures: (2, 0, 1, any) gives "Updated 2 plugin(s); 1
            // cancelled." From here on the restart flag is not used.
            if (cancel > 0 && fail == 0)
            {
                return $"Updated {ok} plugin(s); {cancel} cancelled.";
            }

            // Failures reach this line, and the cancelled tail is added only when cancel is
            // positive: (1, 2, 1, any) gives "Updated 1 plugin(s), 2 failed, 1 cancelled." and (1,
            // 2, 0, any) ends with "2 failed.". Negative counts are not rejected: (1, 0, -1,
            // false) skips both branches above and gives "Updated 1 plugin(s), 0 failed."
            var failingTail = cancel > 0 ? $", {cancel} cancelled." : ".";
            return $"Updated {ok} plugin(s), {fail} failed{failingTail}";
        },
    };

    /// <summary>
    /// Every Russian count text except FormatSelectedAction puts the number after a label and a
    /// colon, so one pattern serves every count with no branch on 1. FormatSelectedAction still
    /// drops the count at 0, just as the English set does.
    /// </summary>
    private static UpdateManagerStrings CreateRussian() => new()
    {
        WindowTitle = "Обновления плагинов Lormetra",
        HeaderSubtitleChecking = "Проверка обновлений плагинов Lormetra...",
        CheckingMessage = "Сканирование установленных плагинов Lormetra и загрузка манифестов...",
        UpToDateTitle = "Все установленные плагины Lormetra актуальны",
        UpToDateSubtitle = "Для установленных через MSI плагинов Lormetra новых версий не найдено.",
        MandatoryBadge = "Обязательное обновление",
        MandatoryTooltip = "Критическое обновление или версия ниже минимальной - пропустить нельзя.",
        SkipVersionButton = "Пропустить эту версию",
        ManualDownloadButton = "Скачать в браузере",
        ManualDownloadHint = "Для автоматической установки в манифесте требуется контрольная сумма SHA-256.",
        RevitYearsPrefix = "Revit:",
        ReleaseDatePrefix = "Дата:",
        UpdateSelectedButton = "Обновить выбранные",
        CheckAgainButton = "Проверить снова",
        CloseButton = "Закрыть",
        CancelButton = "Отмена",
        CheckNowButton = "Проверить сейчас",
        ContinueAnywayButton = "Продолжить установку",
        UacCancelledMessage = "Запрос прав администратора (UAC) отменён. Изменения не внесены.",
        DownloadingTitle = "Скачивание и проверка установщиков...",
        WaitingRevitTitle = "Закройте Autodesk Revit для продолжения",
        WaitingRevitSubtitle = "Сохраните открытые модели и закройте все окна Revit. Установка продолжится автоматически после выхода.",
        ClaudeWarningTitle = "Запущен Claude (Lormetra.Mcp.Adapter)",
        ClaudeWarningMessage = "Обнаружен процесс claude.exe. Закройте Claude перед установкой, чтобы общий адаптер ИИ обновился без перезагрузки.",
        InstallWindowTitle = "Установка обновлений Lormetra",
        InstallRunningSubtitle = "Повторная проверка подписи пакетов и запуск установщика Windows...",
        OpenLogButton = "Открыть лог",
        InvalidJobError = "Файл задания установки отсутствует или повреждён.",
        InstallRefusedError = "Установка остановлена проверкой безопасности.",
        StatusPending = "Ожидание...",
        StatusDownloading = "Скачивание...",
        StatusVerifying = "Проверка SHA-256 и подписи...",
        StatusVerified = "Проверен",
        StatusInstalling = "Установка MSI...",
        StatusInstalled = "Установлен",
        StatusRebootRequired = "Установлен (нужна перезагрузка)",
        StatusCancelled = "Отменено",
        StatusFailed = "Ошибка",
        StatusAnotherInstallInProgress = "Выполняется другая установка Windows Installer (код 1618).",
        StatusVerificationFailed = "Ошибка проверки безопасности (неверный SHA-256 или подпись Lormetra).",
        FormatUpdatesCount = n => $"Доступно обновлений: {n}",
        FormatUpToDateCountNote = n => $"Ещё актуальных плагинов: {n}.",
        FormatPartialFailuresWarning = n => $"Не удалось проверить плагинов: {n} (проверьте сеть или сервер).",
        FormatSelectedAction = n => n == 0 ? "Обновить выбранные" : $"Обновить выбранные ({n})",
        FormatOpenRevitCount = n => $"Открыто процессов Revit: {n}",
        FormatSummaryBanner = (ok, fail, cancel, reboot) =>
        {
            // The three cases match the English banner and are tested in the same order: (3, 0, 0,
            // false) gives "Успешно обновлено плагинов: 3."
            if (fail == 0 && cancel == 0)
            {
                return reboot
                    ? $"Обновлено плагинов: {ok}. Требуется перезагрузка Windows."
                    : $"Успешно обновлено плагинов: {ok}.";
            }

            // Cancellations without failures: (2, 0, 1, any) gives "Обновлено плагинов: 2;
            // отменено: 1."
            if (cancel > 0 && fail == 0)
            {
                return $"Обновлено плагинов: {ok}; отменено: {cancel}.";
            }

            // With failures, (1, 2, 1, any) gives "Обновлено плагинов: 1, ошибок: 2, отменено: 1."
            // and (1, 2, 0, any) ends with "ошибок: 2."
            var failingTail = cancel > 0 ? $", отменено: {cancel}." : ".";
            return $"Обновлено плагинов: {ok}, ошибок: {fail}{failingTail}";
        },
    };
}
