using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace Lormetra.WhyHidden.Views;

/// <summary>
///     Simple modal message window for the plugin.
/// </summary>
public sealed partial class PluginMessageWindow
{
    private readonly Action? _onSecondaryClick;

    /// <param name="message">Main message text.</param>
    /// <param name="secondaryButtonText">Optional second button label (e.g. "Go to page").</param>
    /// <param name="onSecondaryClick">Callback when the secondary button is clicked.</param>
    public PluginMessageWindow(string message, string? secondaryButtonText = null, Action? onSecondaryClick = null)
    {
        InitializeComponent();
        MessageText.Text = message;
        _onSecondaryClick = onSecondaryClick;

        if (!string.IsNullOrEmpty(secondaryButtonText))
        {
            SecondaryButton.Content = secondaryButtonText;
            // With no label the button stays collapsed, so the window shows only OK.
            SecondaryButton.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    ///     Shows the message window modal over Revit.
    /// </summary>
    /// <param name="message">Body text.</param>
    /// <param name="secondaryButtonText">Optional secondary button label.</param>
    /// <param name="onSecondaryClick">Optional action for the secondary button.</param>
    public static void Show(string message, string? secondaryButtonText = null, Action? onSecondaryClick = null)
    {
        var window = new PluginMessageWindow(message, secondaryButtonText, onSecondaryClick);
        var helper = new WindowInteropHelper(window);
        // Owner is the Revit main window handle, so CenterOwner centres on Revit and the dialog
        // stays in front of it.
        helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
        window.ShowDialog();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void SecondaryButton_Click(object sender, RoutedEventArgs e)
    {
        // Closed first so the callback, which may open another window or page, runs after this
        // modal dialog is gone.
        Close();
        _onSecondaryClick?.Invoke();
    }
}
