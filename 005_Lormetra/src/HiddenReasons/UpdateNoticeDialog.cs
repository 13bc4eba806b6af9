/*
 * Shows a Revit task dialog for one available update and acts on the user's choice. The header is
 * chosen by language and by whether the update is mandatory, and the changelog lines form the
 * body. A download link appears only when the notice has a URL, and a skip link only when the
 * update is optional. Choosing download opens the URL in the shell after its scheme is checked.
 * Choosing skip records the version through the scheduler that was passed in.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.UI;
using Lormetra.Updater;
using Lormetra.WhyHidden;
using Serilog;
using Strings;

namespace HiddenReasons;

/// <summary>
/// The update prompt: offers the update (with link) and lets the user skip
/// the version; a mandatory update exposes no skip.
/// </summary>
internal static class UpdateNoticeDialog
{
    public static void ShowNotice(UpdateScheduler scheduler, UpdateNotice notice)
    {
        // The language is read once, so every string in this dialog uses the same language.
        bool ru = UpdatePreferences.UseRussian;
        // There are four headers: mandatory or optional, each in Russian or the other language.
        // Each one places notice.Version and then notice.InstalledVersion between fixed text
        // pieces.
        string header = notice.IsMandatory
            ? ru ? StringTable.StringResource15() + notice.Version + StringTable.StringResource12() + notice.InstalledVersion + StringTable.StringResource10()
                 : StringTable.StringResource13() + notice.Version + StringTable.StringResource14() + notice.InstalledVersion + StringTable.StringResource10()
            : ru ? StringTable.StringResource11() + notice.Version + StringTable.StringResource12() + notice.InstalledVersion + StringTable.StringResource10()
                 : StringTable.StringResource8() + notice.Version + StringTable.StringResource9() + notice.InstalledVersion + StringTable.StringResource10();

        var dialog = new TaskDialog(StringTable.StringResource16())
        {
            MainInstruction = header,
            MainContent = string.Join(StringTable.StringResource17(), notice.ChangelogLines),
            CommonButtons = TaskDialogCommonButtons.Close,
        };

        // A notice without a URL gets no download link.
        if (notice.DownloadUrl != null)
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1,
                ru ? StringTable.StringResource19() : StringTable.StringResource18());
        // A mandatory update never offers a skip link.
        if (!notice.IsMandatory)
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2,
                ru ? StringTable.StringResource21() : StringTable.StringResource20());

        // Close or dismissal matches neither branch below, so nothing happens.
        TaskDialogResult result = dialog.Show();
        // The URL is tested for null again so that OpenUrl is never given null.
        if (result == TaskDialogResult.CommandLink1 && notice.DownloadUrl != null)
        {
            OpenUrl(notice.DownloadUrl);
        }
        else if (result == TaskDialogResult.CommandLink2)
        {
            // The scheduler passes the skip to its checker under the plugin name it was built
            // with.
            scheduler.SkipVersion(notice.Version);
        }
    }

    private static void OpenUrl(string url)
    {
        // Only absolute http or https URLs reach the shell; a relative or file: address returns
        // without any action.
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }

        try
        {
            // UseShellExecute lets the operating system open the URL with its default handler.
            System.Diagnostics.Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // A blocked shell handoff is not worth crashing the dialog.
            Host.GetService<ILogger>().Warning(ex, StringTable.StringResource22());
        }
    }
}
