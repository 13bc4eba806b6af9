using Lormetra.ModelGuard.Views;
using System.Windows;

namespace App.Updates;

/// <summary>In-place WPF dialogs.</summary>
public static class MessageDialog
{
    /// <summary>Shows a warning with an <c>OK</c> button.</summary>
    public static void ShowMessage(string title, string content)
    {
        // The result is discarded because an OK-only dialog has no choice to report.
        _ = Show(PluginMessageWindow.CreateOk(title, content));
    }


    /// <summary>Shows a <c>Yes</c>/<c>No</c> question. True only when <c>Yes</c> was chosen.</summary>
    public static bool ShowConfirm(string title, string prompt, string? content = null)
    {
        // Closing the window gives null, which counts as No.
        return Show(PluginMessageWindow.CreateYesNo(title, prompt, content)) == true;
    }


    /// <summary>Shows a single-line text input. True only when <c>OK</c> was chosen; <paramref name="value" /> holds the entered text.</summary>
    public static bool ShowPrompt(string title, string prompt, out string value, string? initialValue = null)
    {
        var window = PluginPromptWindow.Create(title, prompt, initialValue);
        if (Show(window) == true)
        {
            value = window.EnteredText;
            return true;
        }
        // On cancel the out value is empty rather than null.
        value = string.Empty;
        return false;
    }


    private static bool? Show(Window window)
    {
        return WindowDialogHelper.ShowCentered(window);
    }
}
