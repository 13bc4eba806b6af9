/*
 * Shows a small borderless WPF card window that reports agent activity: a coloured stripe and
 * diamond for running, ok or error, plus a title, a message and an optional detail line.
 * ShowOrUpdate reuses a toast that is still open or builds a new one, applies the payload and
 * shows the window if it is hidden. A DispatcherTimer closes the card after the payload's
 * AutoClose span and pauses while the pointer is over it. A payload without AutoClose keeps the
 * card until it is closed or replaced. The window starts off screen and is moved by
 * AgentModeToast.MoveToCorner once loaded and again whenever its size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Lormetra.Mcp.Connect;

namespace Lormetra.Mcp.Revit
{
    internal sealed class ActivityToast
    {
        /// <summary>
        /// The window is CardWidth plus ShadowRoom on each side, 340 + 2 × 8 = 356 wide, and the
        /// card's Margin of ShadowRoom leaves that 8-pixel band free for the drop shadow to draw
        /// into.
        /// </summary>
        private const double CardWidth = 340d;
        private const double ShadowRoom = 8d;

        private readonly IntPtr _owner;
        private readonly Window _window;
        private readonly Border _stripeBar;
        private readonly Rectangle _diamond;
        private readonly TextBlock _titleText;
        private readonly TextBlock _messageText;
        private readonly TextBlock _detailText;
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Set both by Close and by the window's Closed event, so IsClosed also turns true when the
        /// window closes by another route, and ShowOrUpdate then builds a fresh toast.
        /// </summary>
        private bool _closed;
        /// <summary>
        /// Lets Apply hold the timer back while the pointer rests on the card; MouseLeave starts it
        /// later.
        /// </summary>
        private bool _mouseInside;

        private ActivityToast(IntPtr owner, Action openSettings, string? settingsToolTip)
        {
            _owner = owner;
            _stripeBar = new Border();
            // The diamond face is a square rotated 45 degrees about its centre.
            _diamond = new Rectangle {
                Width = 8,
                Height = 8,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new RotateTransform(45),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(1, 0, 9, 0),
            };
            _titleText = new TextBlock {
                FontSize = 13.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Text),
                VerticalAlignment = VerticalAlignment.Center,
            };
            _messageText = new TextBlock {
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Text),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0),
            };
            _detailText = new TextBlock {
                FontSize = 11.5,
                Foreground = new SolidColorBrush(SubtleText),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 3, 0, 0),
            };
            // Its Interval doubles as a flag: TimeSpan.Zero means no auto close.
            _timer = new DispatcherTimer();
            _timer.Tick += (_, _) => Close();

            // Starting at -32000, -32000 keeps the window out of sight until Loaded runs
            // Reposition, by which time SizeToContent has set the height.
            _window = new Window {
                Title = "Lormetra Agent Activity",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = false,
                Focusable = false,
                Width = CardWidth + (2 * ShadowRoom),
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = -32000,
                Top = -32000,
                Content = BuildCard(openSettings, settingsToolTip),
            };

            // With a zero handle the window is left without an owner.
            if (owner != IntPtr.Zero)
            {
                new System.Windows.Interop.WindowInteropHelper(_window).Owner = owner;
            }

            // While the pointer is over the card the auto close waits.
            _window.MouseEnter += (_, _) => {
                _mouseInside = true;
                _timer.Stop();
            };
            _window.MouseLeave += (_, _) => {
                _mouseInside = false;
                // Leaving starts the countdown again with the full interval, not the time that was
                // left; a Zero interval marks a sticky toast, which is not started.
                if (_timer.Interval > TimeSpan.Zero)
                {
                    _timer.Start();
                }
            };
            // A click on the card dismisses it.
            _window.MouseLeftButtonUp += (_, _) => Close();

            // Runs once the window's handle exists, which is before the Loaded placement.
            _window.SourceInitialized += (_, _) => AgentModeToast.NoActivate(_window);
            _window.Loaded += (_, _) => Reposition();
            _window.SizeChanged += (_, _) => {
                // Height changes, such as Apply showing or collapsing the detail line, move the
                // card again; before Loaded the first placement is left to the Loaded handler.
                if (_window.IsLoaded)
                {
                    Reposition();
                }
            };
            _window.Closed += (_, _) => {
                _closed = true;
                _timer.Stop();
            };
        }

        public bool IsClosed => _closed;

        /// <summary>
        /// Reuses existing only while it is still open, so callers must keep the returned instance.
        /// A reused toast keeps the owner, settings action and tooltip it was built with, and the
        /// ones passed here are ignored. Apply runs before Show, so the first frame already has the
        /// payload's text and colour.
        /// </summary>
        public static ActivityToast ShowOrUpdate(ActivityToast? existing, ActivityToastPayload payload, IntPtr owner, Action openSettings, string settingsToolTip)
        {
            var toast = existing != null && !existing.IsClosed ? existing : new ActivityToast(owner, openSettings, settingsToolTip);
            toast.Apply(payload);
            if (!toast._window.IsVisible)
            {
                toast._window.Show();
            }
            return toast;
        }

        public void Close()
        {
            // Repeat calls return at once; setting _closed before _window.Close leaves the Closed
            // handler only repeating work already done.
            if (_closed)
            {
                return;
            }
            _closed = true;
            _timer.Stop();
            _window.Close();
        }

        private void Apply(ActivityToastPayload payload)
        {
            // Any state other than Running or Ok, including values outside the enum, gets the
            // error colour.
            var state = payload.State switch {
                ActivityToastState.Running => StripeRunning,
                ActivityToastState.Ok => StripeOk,
                _ => StripeError,
            }

;
            var kitBrush = new SolidColorBrush(state); // the same color drives bar and diamond
            // Freezing makes the brush immutable, so the one instance can fill both the bar and
            // the diamond.
            kitBrush.Freeze();
            _stripeBar.Background = kitBrush;
            _diamond.Fill = kitBrush;
            _titleText.Text = payload.Title;
            _messageText.Text = payload.Message;

            var detail = payload.Detail;
            // A null or empty detail collapses the line so it takes no height.
            if (!string.IsNullOrEmpty(detail))
            {
                _detailText.Text = detail;
                _detailText.Visibility = Visibility.Visible;
            }
            else
            {
                _detailText.Text = string.Empty;
                _detailText.Visibility = Visibility.Collapsed;
            }

            // Stopping first makes each new payload restart the countdown from its own AutoClose.
            // Example: a running toast with 5 s left gets an Ok payload with 3 s and closes 3 s
            // later.
            _timer.Stop();
            if (payload.AutoClose is { } autoClose)
            {
                _timer.Interval = autoClose;
                // With the pointer on the card the timer stays stopped; MouseLeave starts it with
                // the new interval.
                if (!_mouseInside)
                {
                    _timer.Start();
                }
            }
            else
            {
                _timer.Interval = TimeSpan.Zero; // sticky until closed or superseded
            }
        }

        private void Reposition()
        {
            AgentModeToast.MoveToCorner(_window, _owner);
        }

        private static readonly Color CardBackground = Color.FromRgb(245, 245, 245);
        private static readonly Color CardBorder = Color.FromRgb(204, 204, 204);
        private static readonly Color Text = Color.FromRgb(51, 51, 51);
        private static readonly Color SubtleText = Color.FromRgb(102, 102, 102);
        private static readonly Color StripeRunning = Color.FromRgb(200, 122, 90);
        private static readonly Color StripeOk = Color.FromRgb(46, 125, 50);
        private static readonly Color StripeError = Color.FromRgb(163, 45, 45);
        /// <summary>
        /// Called from the window initializer in the constructor, after the diamond, stripe and
        /// text blocks exist, because it places those same instances into the layout.
        /// </summary>
        private FrameworkElement BuildCard(Action openSettings, string? settingsToolTip)
        {
            var gear = new TextBlock {
                Text = "⚙",
                FontFamily = new FontFamily("Segoe UI Symbol"),
                FontSize = 15,
                Foreground = new SolidColorBrush(SubtleText),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, -1, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = settingsToolTip,
            };
            gear.MouseEnter += (_, _) => gear.Foreground = new SolidColorBrush(Text);
            gear.MouseLeave += (_, _) => gear.Foreground = new SolidColorBrush(SubtleText);
            gear.MouseLeftButtonUp += (_, e) => {
                e.Handled = true; // the card's own dismissal and the jump target must not both fire
                // The toast closes before openSettings runs.
                Close();
                openSettings();
            };
            // The close glyph has no click handler of its own; its MouseLeftButtonUp bubbles to
            // the window's handler, which closes the toast.
            var close = new TextBlock {
                Text = "×",
                FontSize = 16,
                Foreground = new SolidColorBrush(SubtleText),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, -2, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
            };
            close.MouseEnter += (_, _) => close.Foreground = new SolidColorBrush(Text);
            close.MouseLeave += (_, _) => close.Foreground = new SolidColorBrush(SubtleText);

            // Diamond and title sit on the left; the star column pushes the gear and the close
            // glyph to the right edge.
            var titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(_diamond, 0);
            Grid.SetColumn(_titleText, 1);
            Grid.SetColumn(gear, 2);
            Grid.SetColumn(close, 3);
            titleGrid.Children.Add(_diamond);
            titleGrid.Children.Add(_titleText);
            titleGrid.Children.Add(gear);
            titleGrid.Children.Add(close);

            var content = new StackPanel { Margin = new Thickness(12, 10, 12, 12) };
            content.Children.Add(titleGrid);
            content.Children.Add(_messageText);
            content.Children.Add(_detailText);

            // A fixed 4-pixel column holds the state stripe, and the rest holds the text.
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(_stripeBar, 0);
            Grid.SetColumn(content, 1);
            row.Children.Add(_stripeBar);
            row.Children.Add(content);

            FrameworkElement card = new Border {
                Margin = new Thickness(ShadowRoom),
                Background = new SolidColorBrush(CardBackground),
                BorderBrush = new SolidColorBrush(CardBorder),
                BorderThickness = new Thickness(1),
                SnapsToDevicePixels = true,
                Cursor = System.Windows.Input.Cursors.Hand,
                Effect = new DropShadowEffect {
                    BlurRadius = 12,
                    ShadowDepth = 2,
                    Opacity = 0.2,
                    Color = Colors.Black,
                },
                Child = row,
            }

;
            return card;
        }
    }
}
