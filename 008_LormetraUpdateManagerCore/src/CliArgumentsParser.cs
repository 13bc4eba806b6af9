/*
 * Turns the command-line array into an UpdateManagerLaunchOptions by scanning arguments left to
 * right, matching flag names case-insensitively. TryReadFlagValue accepts both the '=' form and
 * the separate-argument form, and advances the shared loop index when it consumes a value;
 * ParseLanguage maps the --lang value. A later occurrence of a flag overrides an earlier one, and
 * unknown arguments are skipped.
 */
using System;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Разбор аргументов запуска LormetraUpdate.exe:
    ///   <c>--auto</c>                  — фоновый пассивный проход от запланированной задачи/сторожа;
    ///   <c>--manual</c>                — ручной запуск (по умолчанию);
    ///   <c>--revit-pid &lt;n&gt;</c>          — номер процесса запущенного Revit, если он есть;
    ///   <c>--install-batch &lt;путь к job.json&gt;</c> — режим пакетной установки;
    ///                                  без пути/с пустым значением — IsValid=false;
    ///   <c>--lang=ru</c> / <c>--lang ru</c>    — переопределить язык интерфейса (<see cref="UiLanguage"/>).
    /// </summary>
    public static class CliArgumentsParser
    {
        /// <summary>Разбирает args, не выбрасывает на «лишние» неизвестные аргументы — они просто игнорируются.</summary>
        public static UpdateManagerLaunchOptions Parse(string[] args)
        {
            var mode = UpdateManagerLaunchMode.Manual;
            int? revitPid = null;
            string installJobPath = null;
            UiLanguage? languageOverride = null;
            bool isValid = true;

            if (args == null || args.Length == 0)
            {
                return new UpdateManagerLaunchOptions(mode, revitPid, installJobPath, languageOverride, isValid);
            }

            for (int index = 0; index < args.Length; index++)
            {
                string current = args[index];
                if (string.IsNullOrWhiteSpace(current)) continue;

                if (string.Equals(current, "--auto", StringComparison.OrdinalIgnoreCase))
                {
                    mode = UpdateManagerLaunchMode.Auto;
                }
                else if (string.Equals(current, "--manual", StringComparison.OrdinalIgnoreCase))
                {
                    mode = UpdateManagerLaunchMode.Manual;
                }
                else if (TryReadFlagValue(args, ref index, "--revit-pid", out string pidText))
                {
                    // A non-numeric or non-positive value clears any pid set earlier, so
                    // '--revit-pid 42 --revit-pid 0' ends with no pid.
                    if (int.TryParse(pidText, out int pid) && pid > 0)
                    {
                        revitPid = pid;
                    }
                    else
                    {
                        revitPid = null;
                    }
                }
                else if (TryReadFlagValue(args, ref index, "--install-batch", out string installBatchPath))
                {
                    // Both '--install-batch=' with an empty value and a blank following argument
                    // land here, and the following argument is taken as the path whatever it
                    // contains. Once isValid is cleared, nothing sets it back, even if a later
                    // --install-batch supplies a path.
                    mode = UpdateManagerLaunchMode.InstallBatch;
                    if (string.IsNullOrWhiteSpace(installBatchPath))
                    {
                        isValid = false;
                    }
                    else
                    {
                        installJobPath = installBatchPath.Trim();
                    }
                }
                else if (string.Equals(current, "--install-batch", StringComparison.OrdinalIgnoreCase))
                {
                    // Reached only for a bare --install-batch that is the last argument, because
                    // the value-reading branch above returns false when nothing follows the flag.
                    mode = UpdateManagerLaunchMode.InstallBatch;
                    isValid = false;
                }
                else if (TryReadFlagValue(args, ref index, "--lang", out string langText))
                {
                    // An unrecognised language clears an earlier override, so '--lang=ru
                    // --lang=de' ends with no override.
                    languageOverride = ParseLanguage(langText);
                }
            }

            // Keeps InstallBatch mode from coming out valid without a path. A later --auto or
            // --manual changes the mode but leaves isValid false, so '--install-batch= --auto'
            // gives Auto mode with IsValid false.
            if (mode == UpdateManagerLaunchMode.InstallBatch && string.IsNullOrWhiteSpace(installJobPath))
            {
                isValid = false;
            }

            return new UpdateManagerLaunchOptions(mode, revitPid, installJobPath, languageOverride, isValid);
        }

        // Поддерживает одинаково «--flag value» и «--flag=value» (на случай передачи из любого источника).
        private static bool TryReadFlagValue(string[] args, ref int index, string flagName, out string value)
        {
            string current = args[index];
            string prefix = flagName + "=";
            if (current.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                value = current.Substring(prefix.Length);
                return true;
            }

            // The separate form needs a following argument. The pre-increment moves the caller's
            // index past the value so the loop does not read it again as a flag, and a flag with
            // nothing after it returns false.
            if (string.Equals(current, flagName, StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
            {
                value = args[++index];
                return true;
            }

            value = null;
            return false;
        }

        private static UiLanguage? ParseLanguage(string raw)
        {
            // Whitespace and case are ignored, so ' EN ' maps to En; anything other than ru or en
            // gives null.
            if (string.IsNullOrWhiteSpace(raw)) return null;
            switch (raw.Trim().ToLowerInvariant())
            {
                case "ru": return UiLanguage.Ru;
                case "en": return UiLanguage.En;
                default: return null;
            }
        }
    }
}
