using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Lormetra.Mcp.Connect;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// A small card that points at Revit while an agent works and confirms what it did.
/// </summary>
/// <remarks>
/// <para>
/// The toast never activates and never sits topmost. The one piece shared with Agent mode is the
/// no-activate/position plumbing, which <see cref="AgentModeToast"/> exposes; the content and the
/// cadence here are the toast's own.
/// </para>
/// <para>
/// State colours: terracotta while <c>running</c>, green for <c>ok</c>, red for <c>error</c>.
/// The cog closes the toast and calls the caller's action, so the plugin owns what it means
/// (opening its own settings window).
/// </para>
/// </remarks>
internal sealed class ActivityToast
{
    /// <summary>Card width in device-independent pixels.</summary>
    private const double CardWidth = 340;

    /// <summary>Space left for the card's drop shadow, so it is not clipped by the window bounds.</summary>
    private const double ShadowRoom = 8;

    private static readonly Color CardBackground = Color.FromRgb(245, 245, 245);
    private static readonly Color CardBorder = Color.FromRgb(204, 204, 204);
    private static readonly Color Text = Color.FromRgb(51, 51, 51);
    private static readonly Color SubtleText = Color.FromRgb(102, 102, 102);
    private static readonly Color StripeRunning = Color.FromRgb(200, 122, 90);
    private static readonly Color StripeOk = Color.FromRgb(46, 125, 50);
    private static readonly Color StripeError = Color.FromRgb(163, 45, 45);

    /// <summary>The window that should float above; zero means the toast stands on its own.</summary>
    private readonly nint _owner;

    /// <summary>The toast window itself.</summary>
    private readonly Window _window;

    /// <summary>The left stripe; its fill is the state colour.</summary>
    private readonly Border _stripeBar;

    /// <summary>The small state diamond; same colour as the stripe.</summary>
    private readonly Rectangle _diamond;

    /// <summary>The title line.</summary>
    private readonly TextBlock _titleText;

    /// <summary>The message line.</summary>
    private readonly TextBlock _messageText;

    /// <summary>The detail line; collapsed when the payload has none.</summary>
    private readonly TextBlock _detailText;

    /// <summary>Fires when the current auto-close interval has run out.</summary>
    private readonly DispatcherTimer _timer;

    /// <summary>True once the window has been closed; a closed toast is replaced, never reused.</summary>
    private bool _closed;

    /// <summary>True while the pointer is over the card; the timer never runs under the pointer.</summary>
    private bool _mouseInside;

    private ActivityToast(nint owner, Action openSettings, string settingsToolTip)
    {
        _owner = owner;
        _stripeBar = new Border();
        _diamond = new Rectangle { Width = 8, Height = 8, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new RotateTransform(45), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(1, 0, 9, 0) };
        _titleText = new TextBlock { FontSize = 13.5, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Text), VerticalAlignment = VerticalAlignment.Center };
        _messageText = new TextBlock { FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Text), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        _detailText = new TextBlock { FontSize = 11.5, Foreground = new SolidColorBrush(SubtleText), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 0) };
        _timer = new DispatcherTimer();
        // The timer's only job is to close the toast; the hover handlers pause it and resume it.
        _timer.Tick += (_, _) => Close();

        Window window = new()
        {
            Title = "Lormetra Agent Activity",
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            ShowInTaskbar = false,
            ShowActivated = false,
            Topmost = false,
            Focusable = false,
            Width = CardWidth + ShadowRoom * 2,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Left = -32000,
            Top = -32000,
            Content = BuildCard(openSettings, settingsToolTip)
        };
        _window = window;

        // With a zero handle no owner is set, and the toast is left standing on its own.
        if (owner != IntPtr.Zero)
        {
            new System.Windows.Interop.WindowInteropHelper(_window).Owner = owner;
        }

        _window.MouseEnter += (_, _) =>
        {
            _mouseInside = true;
            _timer.Stop();
        };
        _window.MouseLeave += (_, _) =>
        {
            _mouseInside = false;
            // A zero interval means the current payload has no auto-close, so leaving the card
            // must not start a timer.
            if (_timer.Interval > TimeSpan.Zero)
            {
                _timer.Start();
            }
        };
        _window.MouseLeftButtonUp += (_, _) => Close();
        // No-activate is applied once the native handle exists, before the first show, so showing
        // the toast never takes focus from Revit.
        _window.SourceInitialized += (_, _) => AgentModeToast.NoActivate(_window);
        _window.Loaded += (_, _) => Reposition();
        _window.SizeChanged += (_, _) =>
        {
            // SizeChanged can fire before Loaded, while there is no final size yet; repositioning
            // waits for Loaded.
            if (_window.IsLoaded)
            {
                Reposition();
            }
        };
        _window.Closed += (_, _) =>
        {
            // A close from outside, not only through Close, also marks the toast closed, so
            // ShowOrUpdate replaces it instead of reusing it.
            _closed = true;
            _timer.Stop();
        };
    }

    /// <summary>Gets a value indicating whether the window has been closed.</summary>
    public bool IsClosed => _closed;

    /// <summary>
    /// Shows the toast for the given payload, or updates the one that is already up.
    /// </summary>
    /// <param name="existing">The toast from an earlier payload, or null to open a new one.</param>
    /// <param name="payload">What the endpoint should show now.</param>
    /// <param name="owner">Revit's main window handle; zero while Revit has no usable window.</param>
    /// <param name="openSettings">The cog's action, used when a new toast is opened.</param>
    /// <param name="settingsToolTip">The cog's tooltip, for example "Lormetra settings".</param>
    /// <returns>The toast that is now up; callers replace their reference.</returns>
    public static ActivityToast ShowOrUpdate(ActivityToast existing, ActivityToastPayload payload, nint owner, Action openSettings, string settingsToolTip)
    {
        // A closed window cannot be shown again, so a closed toast is replaced by a new one. The
        // owner and cog arguments only affect that new toast.
        ActivityToast toast = existing != null && !existing.IsClosed ? existing : new ActivityToast(owner, openSettings, settingsToolTip);
        toast.Apply(payload);
        if (!toast._window.IsVisible)
        {
            toast._window.Show();
        }

        return toast;
    }

    /// <summary>Closes the toast's window; safe to call when it is already gone.</summary>
    public void Close()
    {
        if (_closed)
        {
            return;
        }

        // The flag is set before the window closes, so the Closed handler and any repeat call find
        // the toast already closed.
        _closed = true;
        _timer.Stop();
        _window.Close();
    }

    /// <summary>Paints the payload's state, lines, and close cadence into the card.</summary>
    private void Apply(ActivityToastPayload payload)
    {
        Color state = payload.State switch
        {
            ActivityToastState.Running => StripeRunning,
            ActivityToastState.Ok => StripeOk,
            _ => StripeError
        };
        // One frozen brush is shared by the stripe and the diamond, which keeps them the same
        // colour.
        SolidColorBrush stripeBrush = new(state);
        stripeBrush.Freeze();
        _stripeBar.Background = stripeBrush;
        _diamond.Fill = stripeBrush;
        _titleText.Text = payload.Title;
        _messageText.Text = payload.Message;
        string? detail = payload.Detail;
        if (detail != null && detail.Length > 0)
        {
            _detailText.Text = detail;
            _detailText.Visibility = Visibility.Visible;
        }
        else
        {
            _detailText.Text = string.Empty;
            _detailText.Visibility = Visibility.Collapsed;
        }

        // Each payload restarts the countdown from its full interval, so an update is never cut
        // short by an earlier deadline.
        _timer.Stop();
        if (payload.AutoClose is TimeSpan close)
        {
            _timer.Interval = close;
            // While the pointer is over the card, the interval is only stored; MouseLeave starts
            // it.
            if (!_mouseInside)
            {
                _timer.Start();
            }
        }
        else
        {
            _timer.Interval = TimeSpan.Zero;
        }
    }

    /// <summary>Keeps the card in its corner after the window's final layout size is known.</summary>
    private void Reposition()
    {
        AgentModeToast.MoveToCorner(_window, _owner);
    }

    /// <summary>
    /// Builds the card: the state stripe on the left, a header row with diamond, title, cog and
    /// close mark, then the message and the optional detail, inside a shadowed border.
    /// </summary>
    private FrameworkElement BuildCard(Action openSettings, string settingsToolTip)
    {
        TextBlock gear = new()
        {
            Text = "⚙",
            FontFamily = new FontFamily("Segoe UI Symbol"),
            FontSize = 15,
            Foreground = new SolidColorBrush(SubtleText),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, -1, 0, 0),
            Cursor = Cursors.Hand,
            ToolTip = settingsToolTip
        };
        gear.MouseEnter += (_, _) => gear.Foreground = new SolidColorBrush(Text);
        gear.MouseLeave += (_, _) => gear.Foreground = new SolidColorBrush(SubtleText);
        gear.MouseLeftButtonUp += (_, e) =>
        {
            // Handled stops the click from bubbling up to the window's own close handler. The
            // toast is closed before the settings action runs.
            e.Handled = true;
            Close();
            openSettings();
        };

        TextBlock close = new()
        {
            Text = "×",
            FontSize = 16,
            Foreground = new SolidColorBrush(SubtleText),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, -2, 0, 0),
            Cursor = Cursors.Hand
        };
        close.MouseEnter += (_, _) => close.Foreground = new SolidColorBrush(Text);
        close.MouseLeave += (_, _) => close.Foreground = new SolidColorBrush(SubtleText);

        Grid header = new();
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_diamond, 0);
        Grid.SetColumn(_titleText, 1);
        Grid.SetColumn(gear, 2);
        Grid.SetColumn(close, 3);
        header.Children.Add(_diamond);
        header.Children.Add(_titleText);
        header.Children.Add(gear);
        header.Children.Add(close);

        StackPanel card = new() { Margin = new Thickness(12, 10, 12, 12) };
        card.Children.Add(header);
        card.Children.Add(_messageText);
        card.Children.Add(_detailText);

        Grid outer = new();
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(_stripeBar, 0);
        Grid.SetColumn(card, 1);
        outer.Children.Add(_stripeBar);
        outer.Children.Add(card);

        Border outline = new()
        {
            Margin = new Thickness(ShadowRoom),
            Background = new SolidColorBrush(CardBackground),
            BorderBrush = new SolidColorBrush(CardBorder),
            BorderThickness = new Thickness(1),
            SnapsToDevicePixels = true,
            Cursor = Cursors.Hand,
            Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.2, Color = Colors.Black },
            Child = outer
        };
        return outline;
    }
}
