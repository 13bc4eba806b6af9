/*
 * Starts the separately installed updater from a fixed path under Program Files and passes it
 * language arguments, with the host process id in one variant. If the process cannot be started,
 * CheckAndNotifyAsync runs a forced check in-process through a short-lived UpdateScheduler. It
 * then shows the update notice, an up-to-date message or a failure message.
 */
using System;
using System.Threading.Tasks;
using Lormetra.Updater;
using Lormetra.WhyHidden.Views;
using Serilog;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Spawns the separately installed updater from the per-machine install and,
/// when it cannot be started, checks for updates in-process.
/// </summary>
internal static class UpdaterLauncher
{
    public static string GetInstallerPath()
    {
        // SpecialFolder.ProgramFiles follows the bitness of the running process, so a 32-bit host
        // resolves to the x86 folder.
        return System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles),
            StringTable.StringResource0(), StringTable.StringResource1(), StringTable.StringResource2());
    }

    public static bool IsInstalled()
    {
        // Access and I/O errors count as not installed.
        try { return System.IO.File.Exists(GetInstallerPath()); }
        catch (System.UnauthorizedAccessException) { return false; }
        catch (System.IO.IOException) { return false; }
    }

    /// <param name="parentProcessId">The host process id handed to the updater.</param>
    public static bool LaunchVersioned(int parentProcessId, bool useRussian, System.Action<string>? log = null)
    {
        // These are the same language tokens that UpdatePreferences writes to its settings file.
        string language = useRussian ? StringTable.StringResource4() : StringTable.StringResource3();
        // The format receives the process id first and the language second.
        return TryLaunch(string.Format(StringTable.StringResource5(), parentProcessId, language), log);
    }

    public static bool LaunchWithLanguage(bool useRussian, System.Action<string>? log = null)
    {
        string language = useRussian ? StringTable.StringResource4() : StringTable.StringResource3();
        // Here the language token is appended directly after a fixed prefix.
        return TryLaunch(StringTable.StringResource6() + language, log);
    }

    /// <summary>
    /// Starts the updater; if that fails, runs a forced in-process check and
    /// shows the update notice, an up-to-date message or a failure message.
    /// </summary>
    public static async Task CheckAndNotifyAsync(bool useRussian, string revitVersion, ILogger logger)
    {
        // A true result only means the process started. The method returns without waiting for the
        // updater.
        if (LaunchWithLanguage(useRussian, message => logger.Debug(message)))
        {
            return;
        }

        // The scheduler lives until the method returns, so the notice dialog's skip link can still
        // use it. Disposing it cancels its token source.
        using var scheduler = new UpdateScheduler(StringTable.StringResource16(), message => logger.Debug(message));

        // A missing assembly version falls back to a fixed string.
        System.Version version = typeof(UpdaterLauncher).Assembly.GetName().Version;
        // Only Major, Minor and Build are passed to the format, so the revision number never
        // appears in the result.
        string installedVersion = version == null
            ? StringTable.StringResource36()
            : string.Format(StringTable.StringResource35(), version.Major, version.Minor, version.Build);

        // This path sets Force and runs no startup delay, and the result is not kept as the
        // scheduler's pending result.
        UpdateCheckResult result = await scheduler.CheckAsync(installedVersion, revitVersion);
        // An UpdateAvailable result with no notice falls through to the failure message.
        if (result.Status == UpdateCheckStatus.UpdateAvailable && result.Notice != null)
        {
            UpdateNoticeDialog.ShowNotice(scheduler, result.Notice);
            return;
        }

        // Every status other than these two ends at the generic failure message.
        if (result.Status == UpdateCheckStatus.UpToDate)
        {
            PluginMessageWindow.Show(
                useRussian
                    ? StringTable.StringResource39() + installedVersion + StringTable.StringResource38()
                    : StringTable.StringResource37() + installedVersion + StringTable.StringResource38(),
                null, null);
            return;
        }

        PluginMessageWindow.Show(useRussian ? StringTable.StringResource41() : StringTable.StringResource40(), null, null);
    }

    private static bool TryLaunch(string args, System.Action<string>? log)
    {
        string exePath = GetInstallerPath();
        // A missing executable returns false without logging, which sends the caller to the
        // in-process check.
        if (!System.IO.File.Exists(exePath)) return false;

        try
        {
            // The updater starts without the shell or a window, with its own folder as the working
            // directory.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = exePath,
                Arguments = args,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = System.IO.Path.GetDirectoryName(exePath) ?? string.Empty,
            });
            return true;
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            // Each start failure is logged under the same prefix and returns false.
            log?.Invoke(StringTable.StringResource7() + ex.Message);
            return false;
        }
        catch (System.InvalidOperationException ex)
        {
            log?.Invoke(StringTable.StringResource7() + ex.Message);
            return false;
        }
        catch (System.IO.IOException ex)
        {
            log?.Invoke(StringTable.StringResource7() + ex.Message);
            return false;
        }
    }
}
