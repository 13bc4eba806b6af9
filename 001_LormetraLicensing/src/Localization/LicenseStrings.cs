/*
 * Supplies the licensing UI's strings in Russian or English, picked by a useRussian flag that most
 * members take. Nearly every member is an expression-bodied ternary with no shared state, so they
 * can be called in any order. FormatError turns an error code and raw message from the licensing
 * client into one localized sentence. It uses ExtractErrorDetail to strip a known prefix off
 * network and client error text, and it reuses ErrorEmptyKey. Codes it does not know fall back to
 * the raw message, and a fixed set of Russian fallback texts is translated when English is
 * requested.
 */
using System;

namespace Lormetra.Licensing.Localization;

/// Централизованный словарь UI-строк для Lormetra.Licensing.
/// Сюда попадают как состояния UI (тексты кнопок, статус), так и маппинги
/// кодов ошибок с сервера — те тоже UI-рендеринг, хардкод сообщений клиенту
/// недопустим.
public static class LicenseStrings
{
    // ── Окно ───────────────────────────────────────────────────────────────

    public static string WindowTitle(bool useRussian) => useRussian
        ? "Lormetra — Управление лицензией"
        : "Lormetra — License Management";

    public static string HeaderTitle(bool useRussian) => useRussian
        ? "Управление лицензией"
        : "License Management";

    /// <summary>
    /// productId is appended as it is; a null productId leaves just the label prefix, because C#
    /// string concatenation treats null as empty.
    /// </summary>
    public static string PluginLabel(bool useRussian, string productId) => useRussian
        ? "Плагин: " + productId
        : "Plugin: " + productId;

    // ── Статус блок ────────────────────────────────────────────────────────

    public static string StatusTrialTitle(bool useRussian) => useRussian
        ? "⏱ Триальный период"
        : "⏱ Trial Period";

    /// <summary>
    /// daysLeft is interpolated unchanged, so zero or a negative count is shown exactly as given;
    /// nothing here clamps it.
    /// </summary>
    public static string StatusTrialDetail(bool useRussian, int daysLeft) => useRussian
        ? $"Осталось дней: {daysLeft}"
        : $"Days remaining: {daysLeft}";

    public static string StatusActiveTitle(bool useRussian) => useRussian
        ? "✓ Подписка активна"
        : "✓ Subscription Active";

    /// <summary>
    /// Both languages use the custom pattern dd.MM.yyyy, where the dots are literal, so the date is
    /// day-first with dots in either UI; the offset's own clock date is formatted, with no
    /// conversion to UTC.
    /// </summary>
    public static string StatusActiveDetailExpiring(bool useRussian, DateTimeOffset expiresAt) => useRussian
        ? $"Действует до: {expiresAt:dd.MM.yyyy}"
        : $"Active until: {expiresAt:dd.MM.yyyy}";

    /// <summary>
    /// Takes no date, unlike StatusActiveDetailExpiring, so it fits a license shown without any
    /// expiry.
    /// </summary>
    public static string StatusActiveDetailLifetime(bool useRussian) => useRussian
        ? "Бессрочная лицензия"
        : "Lifetime license";

    public static string StatusExpiredTitle(bool useRussian) => useRussian
        ? "✕ Лицензия истекла"
        : "✕ License Expired";

    public static string StatusOfflineTokenExpired(bool useRussian) => useRussian
        ? "Срок офлайн-токена истёк. Подключитесь к интернету для продления."
        : "Offline token has expired. Connect to the internet to renew.";

    public static string StatusNotActivatedTitle(bool useRussian) => useRussian
        ? "Лицензия не активирована"
        : "License Not Activated";

    /// <summary>
    /// The 14-day length is fixed text here, in TrialButton and in the TRIAL_EXPIRED message; none
    /// of them reads a trial length, so a change means editing each string.
    /// </summary>
    public static string StatusNotActivatedDetail(bool useRussian) => useRussian
        ? "Введите лицензионный ключ или начните бесплатный 14-дневный триал."
        : "Enter a license key or start a free 14-day trial.";

    // ── Форма ────────────────────────────────────────────────────────────

    public static string KeyLabel(bool useRussian) => useRussian
        ? "Лицензионный ключ"
        : "License Key";

    public static string ActivateButton(bool useRussian) => useRussian
        ? "Активировать"
        : "Activate";

    public static string TrialButton(bool useRussian) => useRussian
        ? "Начать 14-дневный триал"
        : "Start 14-Day Trial";

    public static string ActiveKeyLabel(bool useRussian) => useRussian
        ? "Ключ:"
        : "Key:";

    /// <summary>
    /// Both branches return the same text, so the flag has no visible effect here.
    /// </summary>
    public static string ActiveEmailLabel(bool useRussian) => useRussian
        ? "Email:"
        : "Email:";

    public static string ActiveDevicesLabel(bool useRussian) => useRussian
        ? "Устройства:"
        : "Devices:";

    /// <summary>
    /// For used 3 and max 5 this renders "3 из 5" in Russian or "3 of 5" in English.
    /// </summary>
    public static string ActiveDevicesFormat(bool useRussian, int used, int max) => useRussian
        ? $"{used} из {max}"
        : $"{used} of {max}";

    public static string CurrentDeviceBadge(bool useRussian) => useRussian
        ? "(Этот ПК)"
        : "(This PC)";

    public static string LimitExceededDevicesTitle(bool useRussian) => useRussian
        ? "Занятые рабочие места:"
        : "Occupied seats:";

    public static string LimitExceededHint(bool useRussian) => useRussian
        ? "Чтобы освободить место, деактивируйте плагин на одном из компьютеров выше или обратитесь к администратору лицензии."
        : "To free up a seat, deactivate the plugin on one of the computers above or contact your license administrator.";

    /// <summary>
    /// Returns exactly the text of LimitExceededDevicesTitle, so changing that title changes this
    /// one too.
    /// </summary>
    public static string LimitExceededInstruction(bool useRussian) => LimitExceededDevicesTitle(useRussian);

    /// <summary>
    /// date arrives already formatted as a string; this method only prefixes it and applies no date
    /// pattern.
    /// </summary>
    public static string DeviceActivatedAt(bool useRussian, string date) => useRussian
        ? "Активация: " + date
        : "Activated: " + date;

    public static string DeactivateButton(bool useRussian) => useRussian
        ? "Отвязать от этого ПК"
        : "Unlink from this PC";

    public static string DeactivateTooltip(bool useRussian) => useRussian
        ? "Отвязывает лицензию от текущего компьютера. Вы сможете активировать этот же ключ на другом ПК. Оплаченный период полностью сохраняется."
        : "Unlinks the license from this computer. You can activate the same key on another PC. The paid period is fully preserved.";

    public static string DeactivateInlineHint(bool useRussian) => useRussian
        ? "Освобождает рабочее место. Вы сможете ввести этот же ключ на другом компьютере — дни подписки сохраняются."
        : "Frees up the seat. You can use the same key on another computer — subscription days are preserved.";

    /// <summary>
    /// expiresAt is optional. With a value, a parenthesized dd.MM.yyyy date ends the first bullet;
    /// without one, that bullet stops after the verb phrase. The double newline puts a blank line
    /// between the question and the three bullet lines.
    /// </summary>
    public static string DeactivateConfirmPrompt(bool useRussian, DateTimeOffset? expiresAt = null)
    {
        if (useRussian)
        {
            var until = expiresAt.HasValue ? $" (до {expiresAt.Value:dd.MM.yyyy})" : string.Empty;
            return $"Отвязать лицензию от этого компьютера?\n\n" +
                   $"• Подписка продолжит действовать{until}.\n" +
                   $"• Оплаченные дни НЕ сгорают.\n" +
                   $"• Тот же самый ключ можно будет ввести на другом компьютере.";
        }
        // The English branch mirrors the Russian one line by line, so bullet text must be edited
        // in both.
        var suffix = expiresAt.HasValue ? $" (until {expiresAt.Value:dd.MM.yyyy})" : string.Empty;
        return $"Unlink license from this computer?\n\n" +
               $"• Subscription remains active{suffix}.\n" +
               $"• Paid days are NOT lost.\n" +
               $"• You can use the same key on another computer.";
    }

    public static string DeactivateConfirmTitle(bool useRussian) => useRussian
        ? "Отвязка лицензии"
        : "Unlink License";

    public static string ErrorEmptyKey(bool useRussian) => useRussian
        ? "Введите лицензионный ключ"
        : "Enter a license key";

    public static string LoadingText(bool useRussian) => useRussian
        ? "Подождите..."
        : "Please wait...";

    public static string CloseButton(bool useRussian) => useRussian
        ? "Закрыть"
        : "Close";

    /// <summary>
    /// This is a property rather than a method, so it takes no language flag and is the same for
    /// both UIs.
    /// </summary>
    public static string WebsiteUrl => "https://plugins.example";

    /// <summary>
    /// The flag is ignored; the same display text is returned in both languages.
    /// </summary>
    public static string WebsiteLinkText(bool useRussian) => "plugins.example";

    public static string WebsiteTooltip(bool useRussian) => useRussian
        ? "Перейти на сайт plugins.example — каталог плагинов и продление лицензий"
        : "Visit plugins.example — plugin catalog and license renewals";

    // ── Маппинг ошибок сервера ────────────────────────────────────────────

    /// Преобразует код/сообщение ошибки от LicenseClient в локализованную фразу.
    /// Если код не распознан — возвращает server message как есть (он уже от сервера).
    public static string FormatError(string? errorCode, string? rawMessage, bool useRussian)
    {
        // Codes are matched exactly and case-sensitively. A null errorCode matches no case and
        // falls to default, as does any unlisted code, including a lowercase spelling of a listed
        // one.
        switch (errorCode)
        {
            case "EMPTY_KEY":
                // Delegating to ErrorEmptyKey keeps this wording identical to that method's text.
                return ErrorEmptyKey(useRussian);
            case "LICENSE_NOT_FOUND":
                return useRussian
                    ? "Лицензионный ключ не найден. Проверьте правильность ввода."
                    : "License key not found. Please check your input.";
            case "LICENSE_EXPIRED":
                return useRussian
                    ? "Срок действия подписки истёк. Продлите подписку."
                    : "Subscription has expired. Please renew your subscription.";
            case "LICENSE_REVOKED":
                return useRussian
                    ? "Лицензия заблокирована. Обратитесь в поддержку."
                    : "License has been revoked. Please contact support.";
            case "LICENSE_CANCELLED":
                return useRussian
                    ? "Подписка отменена."
                    : "Subscription was cancelled.";
            case "PRODUCT_NOT_ALLOWED":
                return useRussian
                    ? "Этот ключ не подходит для данного плагина."
                    : "This license key is not valid for this plugin.";
            case "DEVICE_LIMIT_EXCEEDED":
                return useRussian
                    ? "Превышен лимит устройств. Деактивируйте лицензию на другом ПК."
                    : "Device limit exceeded. Deactivate the license on another PC.";
            case "TRIAL_EXPIRED":
                return useRussian
                    ? "Триальный период (14 дней) для этого устройства уже завершился. Для продолжения работы приобретите подписку."
                    : "14-day trial period for this device has ended. Please purchase a subscription to continue.";
            case "TRIAL_ALREADY_USED":
                return useRussian
                    ? "Триал для этого устройства уже был использован."
                    : "Trial has already been used on this device.";
            case "TRIAL_FAILED":
                return useRussian
                    ? "Не удалось запустить триал."
                    : "Failed to start trial.";
            case "ACTIVATE_FAILED":
                return useRussian
                    ? "Не удалось активировать лицензию."
                    : "Failed to activate license.";
            case "DEACTIVATE_NO_LICENSE":
                return useRussian
                    ? "Нет активной лицензии для деактивации."
                    : "No active license to deactivate.";
            case "DEACTIVATE_FAILED":
                return useRussian
                    ? "Ошибка деактивации."
                    : "Failed to deactivate license.";
            case "TIMEOUT":
                return useRussian
                    ? "Сервер лицензий не отвечает. Проверьте подключение к интернету."
                    : "License server is not responding. Check your internet connection.";
            // Braces give this case its own scope, so detail can be declared again under
            // CLIENT_ERROR. For example, raw "Network error: timed out" yields detail "timed out":
            // Russian shows "Нет связи с сервером: timed out" and English shows "Network error:
            // timed out". A null raw message gives the generic no-connection sentence.
            case "NETWORK_ERROR":
            {
                // Both the Russian and the English prefix are passed, so a message written in
                // either language loses its prefix before it is re-prefixed in the requested one.
                var detail = ExtractErrorDetail(rawMessage, "Нет связи с сервером:", "Network error:");
                return useRussian
                    ? (string.IsNullOrEmpty(detail) ? "Нет связи с сервером лицензий." : "Нет связи с сервером: " + detail)
                    : (string.IsNullOrEmpty(detail) ? "No connection to license server." : "Network error: " + detail);
            }
            case "CLIENT_ERROR":
            {
                // This works like NETWORK_ERROR: for "Client error: bad json" the detail is "bad
                // json", and an empty detail falls back to the bare "Client error." text.
                var detail = ExtractErrorDetail(rawMessage, "Ошибка клиента:", "Client error:");
                return useRussian
                    ? (string.IsNullOrEmpty(detail) ? "Ошибка клиента." : "Ошибка клиента: " + detail)
                    : (string.IsNullOrEmpty(detail) ? "Client error." : "Client error: " + detail);
            }
            case "SERVER_MISCONFIGURED":
                return useRussian
                    ? "Криптографический ключ сервера не настроен."
                    : "License server cryptographic key is misconfigured.";
            case "INTERNAL_ERROR":
                return useRussian
                    ? "Внутренняя ошибка сервера. Попробуйте позже."
                    : "Internal server error. Please try again later.";
            case "INVALID_REQUEST":
                return useRussian
                    ? "Некорректные параметры запроса."
                    : "Invalid request parameters.";
            // This branch handles null and unlisted codes, and the raw message is its only source
            // of text.
            default:
            {
                // Сообщения без кода: показываем то что вернул клиент.
                var msg = rawMessage;
                // Null, empty and whitespace-only messages all get the generic unknown-error
                // sentence instead of a blank string.
                if (string.IsNullOrWhiteSpace(msg))
                    return useRussian ? "Неизвестная ошибка." : "An unknown error occurred.";

                // Если эн-UI — конвертируем русские fallback-префиксы в английские.
                if (!useRussian)
                {
                    // Unlike ExtractErrorDetail, these prefixes include the trailing space, use
                    // the default culture-sensitive StartsWith, and keep the remainder untrimmed.
                    // For example, "Ошибка клиента: bad json" becomes "Client error: bad json".
                    if (msg.StartsWith("Ошибка клиента: "))
                        return "Client error: " + msg.Substring("Ошибка клиента: ".Length);
                    if (msg.StartsWith("Нет связи с сервером: "))
                        return "Network error: " + msg.Substring("Нет связи с сервером: ".Length);
                    // These are exact whole-string matches, so a trailing period, extra spaces or
                    // a different case leaves the message untranslated. The English replacements
                    // add a period where the Russian source has none.
                    if (msg == "Не удалось запустить триал") return "Failed to start trial.";
                    if (msg == "Введите лицензионный ключ") return "Enter a license key.";
                    if (msg == "Нет активной лицензии для деактивации") return "No active license to deactivate.";
                    if (msg == "Ошибка деактивации") return "Failed to deactivate license.";
                    if (msg == "Лицензия не найдена.") return "License not found.";
                }

                // In the Russian UI the message always reaches here unchanged. In English, so does
                // any text that matched none of the checks above.
                return msg;
            }
        }
    }

    /// <summary>
    /// Removes the first matching prefix, compared ordinally and ignoring case, and then trims what
    /// remains. Prefixes are tried in the order given. With no match, the whole trimmed message is
    /// returned, so unprefixed text still becomes the detail. Null or whitespace input returns an
    /// empty string, which the callers treat as no detail.
    /// </summary>
    private static string ExtractErrorDetail(string? rawMessage, params string[] prefixes)
    {
        var msg = rawMessage;
        if (string.IsNullOrWhiteSpace(msg))
            return string.Empty;

        // The first prefix that matches wins and the loop stops; order matters only when one
        // prefix begins another.
        foreach (var prefix in prefixes)
        {
            if (msg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // The prefixes passed end at the colon, so Trim removes the space after it. For
                // example, "client error:  x " gives "x".
                return msg.Substring(prefix.Length).Trim();
            }
        }

        return msg.Trim();
    }
}
