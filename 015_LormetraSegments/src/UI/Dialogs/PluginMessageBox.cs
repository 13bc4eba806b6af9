/*
 * Builds and shows modal WPF dialogs in code in place of the system message box: a captioned
 * window sized to its content, a wrapped message, an optional help hyperlink and buttons. Each
 * dialog creates its own Window and merges the shared button styles into it before any button
 * looks up its style, then blocks in ShowDialog. Button and link handlers write the outcome into
 * locals captured by lambdas and set DialogResult, which closes the window; the method reads those
 * locals after ShowDialog returns. A second entry point shows a vertical three-choice dialog for
 * editing a shared length or color.
 */
using Lormetra.Segments.Domain;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Lormetra.Segments.Localization;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.UI.Dialogs;

/// <summary>
/// Custom MessageBox consistent with SAM styling (Window, same colors and layout).
/// Buttons: Ok, Yes/No, Ok/Cancel.
/// Optional [More info] line (SAM-style) closes the dialog and reports it through <c>openHelpRequested</c> so callers can open the help.
/// </summary>
public static class PluginMessageBox
{
    /// <summary>
    /// Foreground color shared by every help link that CreateHelpLinkLine creates.
    /// </summary>
    private static readonly Color LinkColor = Color.FromRgb(0x22, 0x22, 0x22);

    /// <summary>Merges the dialog button styles into a host window.</summary>
    private static void EnsureSamButtonStyles(Window host)
    {
        // Paths are prefixed with "/" to form relative pack URIs; the styles file must hold the
        // "dialogButtonOk" key that every button lookup below needs, or FindResource throws.
        // The styles come from the add-in's own dictionary, in place of the button, dimension and background
        // dictionaries of an assembly this repository does not hold.
        string[] packUris = ["Lormetra.Segments;component/UI/Dialogs/DialogStyles.xaml"];
        foreach (string uri in packUris)
        {
            // The styles are merged into the dialog's own Resources, so they apply only to that
            // window and each new dialog merges them again.
            host.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new System.Uri($"/{uri}", System.UriKind.Relative)
            });
        }
    }

    /// <summary>Shows a modal dialog with message and buttons. Returns the chosen button result.</summary>
    public static MessageBoxResult Show(
        Window? owner,
        string message,
        string caption,
        MessageBoxButton button = MessageBoxButton.OK,
        MessageBoxImage image = MessageBoxImage.None,
        IPluginStrings? strings = null)
        => ShowWithOptionalHelp(owner, message, caption, button, image, strings, null, out _);

    /// <summary>
    /// Same as <see cref="Show"/> but optionally renders a clickable help link line above the buttons.
    /// </summary>
    public static MessageBoxResult ShowWithOptionalHelp(
        Window? owner,
        string message,
        string caption,
        MessageBoxButton button,
        MessageBoxImage image,
        IPluginStrings? strings,
        string? helpLinkText,
        out bool openHelpRequested)
    {
        // Stays None if the window is closed from its title bar without a button press; the return
        // statement then substitutes DefaultResult.
        MessageBoxResult result = MessageBoxResult.None;
        openHelpRequested = false;
        // Without strings, button labels fall back to the English set.
        IPluginStrings s = strings ?? new EnglishPluginStrings();
        // A separate local is needed because a lambda cannot capture the out parameter; it is
        // copied to openHelpRequested after ShowDialog returns.
        bool helpRequested = false;

        // Without an owner the dialog centers on the screen; with one it centers over that window
        // and is owned by it.
        var dialog = new Window
        {
            Title = caption,
            Icon = PluginIcons.WindowIcon,
            ResizeMode = ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 340,
            MaxWidth = 520,
            ShowInTaskbar = false,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Owner = owner,
            Background = Brushes.White
        };
        EnsureSamButtonStyles(dialog);

        var grid = new Grid
        {
            Margin = new Thickness(16)
        };
        // Three auto rows hold the message, the optional help line and the buttons; the help row
        // has zero height when no link is added.
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var text = new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 460,
            Margin = new Thickness(0, 0, 0, 12)
        };
        Grid.SetRow(text, 0);
        grid.Children.Add(text);

        // Blank or whitespace-only link text omits the help line entirely, so openHelpRequested
        // can only become true when a link was shown.
        if (!string.IsNullOrWhiteSpace(helpLinkText))
        {
            var helpLine = CreateHelpLinkLine(helpLinkText, () =>
            {
                helpRequested = true;
                // The help link counts as Cancel, and setting DialogResult to false closes the
                // modal window just as a button does.
                result = MessageBoxResult.Cancel;
                dialog.DialogResult = false;
            });
            Grid.SetRow(helpLine, 1);
            grid.Children.Add(helpLine);
        }

        // The callback lets button clicks write into the same captured result that the help link
        // uses.
        var buttons = CreateButtonStack(button, dialog, s, r => result = r);
        Grid.SetRow(buttons, 2);
        grid.Children.Add(buttons);

        dialog.Content = grid;
        // Blocks until a button, the help link or the title-bar close ends the dialog.
        dialog.ShowDialog();
        openHelpRequested = helpRequested;
        // Example: for YesNo closed from the title bar, result is still None, so No is returned.
        return result == MessageBoxResult.None ? DefaultResult(button) : result;
    }

    private static TextBlock CreateHelpLinkLine(string label, Action onClick)
    {
        var link = new Hyperlink(new Run(label))
        {
            Foreground = new SolidColorBrush(LinkColor)
        };
        link.Click += (_, _) => onClick();
        var tb = new TextBlock(link)
        {
            Margin = new Thickness(0, 0, 0, 12),
            FontSize = 12
        };
        return tb;
    }

    /// <summary>
    /// Maps a dismissal without a button press to the negative choice of each set: No for YesNo,
    /// Cancel for OKCancel, and OK otherwise.
    /// </summary>
    private static MessageBoxResult DefaultResult(MessageBoxButton b)
    {
        return b switch
        {
            MessageBoxButton.YesNo => MessageBoxResult.No,
            MessageBoxButton.OKCancel => MessageBoxResult.Cancel,
            _ => MessageBoxResult.OK
        };
    }

    private static StackPanel CreateButtonStack(
        MessageBoxButton button,
        Window dialog,
        IPluginStrings s,
        System.Action<MessageBoxResult> setResult)
    {
        var panel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right
        };

        // isDefault binds Enter and isCancel binds Escape to the button, so keyboard dismissal
        // also runs the Click handler below and records a result.
        void AddButton(string label, MessageBoxResult value, bool isDefault, bool isCancel)
        {
            var btn = new Button
            {
                Content = label,
                MinWidth = 88,
                MinHeight = 28,
                Margin = new Thickness(8, 0, 0, 0),
                IsDefault = isDefault,
                IsCancel = isCancel,
                Padding = new Thickness(12, 4, 12, 4),
                Style = (Style)dialog.FindResource(isDefault ? "dialogButtonOk" : "dialogButtonOk")
            };
            btn.Click += (_, _) =>
            {
                setResult(value);
                // DialogResult is only true or false; the exact button reaches the caller through
                // setResult, so No and Cancel both close with false yet return different results.
                dialog.DialogResult = value == MessageBoxResult.OK || value == MessageBoxResult.Yes;
            };
            panel.Children.Add(btn);
        }

        switch (button)
        {
            case MessageBoxButton.YesNo:
                AddButton(s.DialogButtonYes, MessageBoxResult.Yes, true, false);
                AddButton(s.DialogButtonNo, MessageBoxResult.No, false, true);
                break;
            case MessageBoxButton.OKCancel:
                AddButton(s.DialogButtonOk, MessageBoxResult.OK, true, false);
                AddButton(s.DialogButtonCancel, MessageBoxResult.Cancel, false, true);
                break;
            case MessageBoxButton.OK:
            default:
                // Any other MessageBoxButton value, such as YesNoCancel, also gets this single
                // button. It is both default and cancel, so Enter and Escape both return OK.
                AddButton(s.DialogButtonOk, MessageBoxResult.OK, true, true);
                break;
        }

        return panel;
    }

    /// <summary>Asks how to edit a length or color shared with other elements: change the shape type, give the element its own value, or cancel. Includes a help link and a "don't ask again" option.</summary>
    public static SharedLengthOrColorEditDialogResult ShowSharedLengthOrColorEditChoice(
        Window? owner,
        string message,
        string caption,
        IPluginStrings strings)
    {
        // Starts as Cancel so that closing from the title bar without a click reports Cancel.
        var choice = SharedLengthOrColorEditChoice.Cancel;
        bool openHelp = false;
        var dialog = new Window
        {
            Title = caption,
            Icon = PluginIcons.WindowIcon,
            ResizeMode = ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 380,
            MaxWidth = 560,
            ShowInTaskbar = false,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Owner = owner,
            Background = Brushes.White
        };
        EnsureSamButtonStyles(dialog);

        var grid = new Grid { Margin = new Thickness(16) };
        // Four auto rows hold the message, the choice buttons, the help link and the
        // don't-ask-again check box.
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var text = new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 500,
            Margin = new Thickness(0, 0, 0, 12)
        };
        Grid.SetRow(text, 0);
        grid.Children.Add(text);

        var buttons = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Vertical,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
        };

        void AddButton(string label, SharedLengthOrColorEditChoice value, bool isDefault, bool isCancel)
        {
            var btn = new Button
            {
                Content = label,
                MinHeight = 28,
                Margin = new Thickness(0, 0, 0, 8),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                IsDefault = isDefault,
                IsCancel = isCancel,
                Padding = new Thickness(12, 6, 12, 6),
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                Style = (Style)dialog.FindResource(isDefault ? "dialogButtonOk" : "dialogButtonOk")
            };
            btn.Click += (_, _) =>
            {
                choice = value;
                // Only the cancel choice closes with a false DialogResult; callers see the
                // returned choice, not DialogResult.
                dialog.DialogResult = value != SharedLengthOrColorEditChoice.Cancel;
            };

            buttons.Children.Add(btn);
        }

        // Call order sets the top-to-bottom layout: ChangeEntireType answers Enter and the last
        // button answers Escape.
        AddButton(strings.ConfirmSharedLengthOrColorEditChangeType, SharedLengthOrColorEditChoice.ChangeEntireType, isDefault: true, isCancel: false);
        AddButton(strings.ConfirmSharedLengthOrColorEditEnableUnique, SharedLengthOrColorEditChoice.EnableUniqueAndApplyToInstance, isDefault: false, isCancel: false);
        AddButton(strings.DialogButtonCancel, SharedLengthOrColorEditChoice.Cancel, isDefault: false, isCancel: true);
        // Removes the bottom spacing from the last stacked button so the list does not end with an
        // 8 px gap above the help link.
        if (buttons.Children.Count > 0 && buttons.Children[buttons.Children.Count - 1] is Button cancelButton)
            cancelButton.Margin = new Thickness(0);

        Grid.SetRow(buttons, 1);
        grid.Children.Add(buttons);

        // Clicking help closes the dialog as a cancel and sets openHelp so the caller can open the
        // help afterwards.
        var helpLink = CreateHelpLinkLine(strings.ButtonHelpMoreInfo, () =>
        {
            openHelp = true;
            choice = SharedLengthOrColorEditChoice.Cancel;
            dialog.DialogResult = false;
        });
        helpLink.Margin = new Thickness(0, 4, 0, 0);
        Grid.SetRow(helpLink, 2);
        grid.Children.Add(helpLink);

        var dontAsk = new System.Windows.Controls.CheckBox
        {
            Content = strings.ConfirmSharedLengthOrColorEditDontAskAgain,
            Margin = new Thickness(0, 8, 0, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center
        };
        Grid.SetRow(dontAsk, 3);
        grid.Children.Add(dontAsk);

        dialog.Content = grid;
        dialog.ShowDialog();
        // The check box counts only for ChangeEntireType; ticking it and then choosing the unique
        // option, cancelling or opening help still yields false.
        bool dontAskAgain = choice == SharedLengthOrColorEditChoice.ChangeEntireType && dontAsk.IsChecked == true;
        return new SharedLengthOrColorEditDialogResult(choice, dontAskAgain, openHelp);
    }
}
