/*
 * Shows a single-line text prompt created only through Create. When loaded it focuses the input
 * and selects its text, so typing replaces the initial value. The caller reads EnteredText after
 * ShowDialog: OK gives true and Cancel gives false.
 */
using System.Windows;
using Lormetra.ModelGuard.Core;
using AccessPolicy;

namespace Lormetra.ModelGuard.Views;

/// <summary>
/// Prompt window used for Rules / Administrators / Connection add flows.
/// </summary>
public partial class PluginPromptWindow : Window
{
    private PluginPromptWindow()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            InputTextBox.Focus();
            InputTextBox.SelectAll();
        };
    }

    /// <summary>
    /// Surrounding whitespace is trimmed; a null Text yields an empty string.
    /// </summary>
    public string EnteredText => InputTextBox.Text?.Trim() ?? string.Empty;

    public static PluginPromptWindow Create(string title, string instruction, string? initialValue = null)
    {
        var localization = Host.GetService<ILocalizationService>();
        return new PluginPromptWindow
        {
            Title = title,
            InstructionText = { Text = instruction },
            InputTextBox = { Text = initialValue ?? string.Empty },
            OkButton = { Content = localization.Localize("Button_OK") },
            CancelButton = { Content = localization.Localize("Button_Cancel") }
        };
    }

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
