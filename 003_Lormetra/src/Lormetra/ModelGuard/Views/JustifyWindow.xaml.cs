using System;
using System.Windows;
using System.Windows.Controls;
using AccessPolicy;

namespace Lormetra.ModelGuard.Views;

/// <summary>
/// Dialog window for justifying policy bypass with written explanation.
/// </summary>
public partial class JustifyWindow : Window
{
    public JustifyWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The justification text entered by the user.
    /// </summary>
    public string JustificationText => JustificationTextBox.Text.Trim();

    /// <summary>
    /// Initializes the dialog with policy information.
    /// </summary>
    /// <param name="policyName">Name of the violated policy.</param>
    /// <param name="message">Type/severity message.</param>
    /// <param name="minLength">Minimum required justification length.</param>
    /// <param name="requireJustification">When false, OK button always enabled and textbox hidden.</param>
    public void Initialize(string policyName, string message, int minLength, bool requireJustification)
    {
        var localization = Lormetra.ModelGuard.Host.GetService<ILocalizationService>();

        // Both fields must be set before UpdateConfirmState runs at the end of this method; with
        // the editor hidden the minimum is forced to 0.
        RequireJustification = requireJustification;
        MinRequiredLength = requireJustification ? minLength : 0;

        Title = localization.Localize(requireJustification ? "Justify_Title" : "Justify_AcknowledgeTitle");
        CancelButton.Content = localization.Localize("Button_Cancel");
        ConfirmButton.Content = localization.Localize(requireJustification ? "Button_Confirm" : "Button_Continue");

        PolicyNameText.Text = policyName;
        MessageText.Text = message;

        var showEditor = requireJustification;
        JustificationTextBox.Visibility = showEditor ? Visibility.Visible : Visibility.Collapsed;
        LengthPanel.Visibility = showEditor ? Visibility.Visible : Visibility.Collapsed;

        if (showEditor)
        {
            // The label shows the caller's minLength, which equals MinRequiredLength here because
            // this branch only runs when justification is required.
            MinLengthText.Text = localization.FormatText("Justify_MinLengthFormat", new object[] { minLength });
            // Clearing the box raises TextChanged, which calls UpdateConfirmState, so the counter
            // may update before the explicit call below.
            JustificationTextBox.Text = string.Empty;
        }

        // Needed in both modes: acknowledge mode enables Confirm immediately, justify mode starts
        // disabled unless minLength is 0 or less.
        UpdateConfirmState();
    }

    private bool RequireJustification { get; set; }

    private int MinRequiredLength { get; set; }

    /// <summary>
    /// Handles text changes to update character counter and button state.
    /// </summary>
    private void JustificationTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateConfirmState();
    }

    /// <summary>
    /// Updates the character counter and enables/disables the confirm button.
    /// </summary>
    private void UpdateConfirmState()
    {
        // Acknowledge mode skips the counter entirely; Confirm stays enabled whatever the text box
        // holds.
        if (!RequireJustification)
        {
            ConfirmButton.IsEnabled = true;
            return;
        }

        var localization = Lormetra.ModelGuard.Host.GetService<ILocalizationService>();
        // Length counts trimmed text, so whitespace padding never satisfies the minimum. With a
        // minimum of 20, "   short   " counts as 5 and keeps Confirm disabled.
        var length = JustificationText.Length;
        LengthCounterText.Text = localization.FormatText("Justify_CharCountFormat", new object[] { length });
        ConfirmButton.IsEnabled = length >= MinRequiredLength;
    }

    private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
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
