/*
 * Builds modal message dialogs through two factory methods, as the constructor is private: an
 * OK-only notice and a Yes/No question. Both share one layout and the same button handlers, where
 * the primary button sets DialogResult to true and the secondary sets it to false.
 */
using System.Windows;
using Lormetra.ModelGuard.Core;
using AccessPolicy;

namespace Lormetra.ModelGuard.Views;

/// <summary>
/// Plugin message window.
/// </summary>
public partial class PluginMessageWindow : Window
{
    private PluginMessageWindow() => InitializeComponent();

    public static PluginMessageWindow CreateOk(string title, string message)
    {
        var localization = Host.GetService<ILocalizationService>();
        return new PluginMessageWindow
        {
            Title = title,
            InstructionText = { Text = message },
            ContentText = { Visibility = Visibility.Collapsed },
            PrimaryButton = { Content = localization.Localize("Button_OK"), IsCancel = true },
            SecondaryButton = { Visibility = Visibility.Collapsed }
        };
    }

    public static PluginMessageWindow CreateYesNo(string title, string instruction, string? content)
    {
        var localization = Host.GetService<ILocalizationService>();
        var window = new PluginMessageWindow { Title = title };
        window.InstructionText.Text = instruction;
        // Null, empty or whitespace-only content counts as absent, so the content block is
        // collapsed.
        if (string.IsNullOrWhiteSpace(content))
        {
            window.ContentText.Visibility = Visibility.Collapsed;
        }
        else
        {
            window.ContentText.Text = content;
        }
        // Yes is the primary button, so a Yes answer gives DialogResult true.
        window.PrimaryButton.Content = localization.Localize("Button_Yes");
        window.SecondaryButton.Content = localization.Localize("Button_No");
        return window;
    }

    private void PrimaryButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void SecondaryButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
