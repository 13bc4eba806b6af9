using System;
using System.Diagnostics;
using Autodesk.Revit.UI;
using Lormetra.Segments;
using Lormetra.Segments.Localization;
using Lormetra.Updater;
using Resources;

namespace App.Updates
{
    /// <summary>
    /// TaskDialog with changelog, a download button and an option to skip the version.
    /// </summary>
    internal static class UpdatePrompt
    {
        public static void ShowUpdateDialog(UpdateResponder checker, UpdateNotice notice)
        {
            // Every language other than Russian gets the English texts.
            bool isRussian = Host.GetService<ILocalizationService>().Language == PluginLanguage.Russian;
            string instruction = notice.IsMandatory
                ? (isRussian
                    ? StringTable.CachedText015() + notice.Version + StringTable.CachedText012() + notice.InstalledVersion + StringTable.CachedText010()
                    : StringTable.CachedText013() + notice.Version + StringTable.CachedText014() + notice.InstalledVersion + StringTable.CachedText010())
                : (isRussian
                    ? StringTable.CachedText011() + notice.Version + StringTable.CachedText012() + notice.InstalledVersion + StringTable.CachedText010()
                    : StringTable.CachedText008() + notice.Version + StringTable.CachedText009() + notice.InstalledVersion + StringTable.CachedText010());
            TaskDialog dlg = new TaskDialog(StringTable.CachedText016())
            {
                MainInstruction = instruction,
                MainContent = string.Join(StringTable.CachedText017(), notice.ChangelogLines),
                CommonButtons = TaskDialogCommonButtons.Close,
            };
            if (notice.DownloadUrl != null)
            {
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, isRussian ? StringTable.CachedText019() : StringTable.CachedText018());
            }
            // Mandatory updates get no skip link, so Dismiss is only ever reached for optional
            // versions.
            if (!notice.IsMandatory)
            {
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, isRussian ? StringTable.CachedText021() : StringTable.CachedText020());
            }
            // Closing the dialog returns Close, which matches neither branch and leaves the notice
            // undismissed.
            TaskDialogResult res = dlg.Show();
            // CommandLink1 exists only when a URL was given; the second null check keeps OpenUrl
            // from receiving null.
            if (res == TaskDialogResult.CommandLink1 && notice.DownloadUrl != null)
            {
                OpenUrl(notice.DownloadUrl);
            }
            else if (res == TaskDialogResult.CommandLink2)
            {
                checker.Dismiss(notice.Version);
            }
        }

        private static void OpenUrl(string url)
        {
            // Only launch failures are caught and logged; other exceptions propagate to the
            // caller.
            try
            {
                // UseShellExecute must be true for a URL to open in the default browser; without
                // it Process.Start treats the string as an executable.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
            {
                Host.GetService<Serilog.ILogger>().Warning(ex, StringTable.CachedText022());
            }
        }
    }
}
