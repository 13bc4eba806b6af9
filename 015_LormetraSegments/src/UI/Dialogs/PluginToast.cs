/*
 * Shows a borderless, non-activating toast near the bottom-right corner of the work area,
 * optionally owned by a native window, and tracks the open toast in the static _current field.
 * Show moves the work onto the application dispatcher when called from another thread, or runs it
 * inline when there is no application dispatcher. Each new toast first closes the previous one
 * through ClosePrevious, then closes itself through the same method on a timer tick or a left
 * click. Its Closed handler stops the timer and clears _current only while the field still points
 * at that toast.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Lormetra.Segments.UI.Dialogs;

/// <summary>
/// Non-blocking toast at the bottom right of the work area (WPF window, optionally owned by a native window handle).
/// Small notification – no OK – closes after 4 s or on click.
/// </summary>
public static class PluginToast
{
    private const double AutoCloseSeconds = 4.0;
    private const double MarginFromEdge = 24;

    /// <summary>Shows a small notification (no Ok). Closes after 4 seconds or when clicked.</summary>
    public static void Show(string message, nint ownerHandle = 0)
    {
        // Empty or whitespace-only messages show nothing and leave any current toast open.
        if (string.IsNullOrWhiteSpace(message))
            return;

        var dispatcher = System.Windows.Application.Current?.Dispatcher;

        // CheckAccess returning true means the caller is already on the UI thread; BeginInvoke
        // queues the toast without waiting, so Show can return before it appears.
        if (dispatcher is null || dispatcher.CheckAccess())
            ShowImpl();
        else
            dispatcher.BeginInvoke(new System.Action(ShowImpl));

        void ShowImpl()
        {
            // Closing the old toast before _current is reassigned keeps a rapid series of calls
            // down to one visible toast.
            ClosePrevious();

            // AllowsTransparency requires WindowStyle.None; with the transparent background only
            // the rounded border is visible, and ShowActivated false leaves focus in the host
            // window.
            var dialog = new Window
            {
                Title = string.Empty,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 280,
                MaxWidth = 420,
                ShowInTaskbar = false,
                ShowActivated = false,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                WindowStartupLocation = WindowStartupLocation.Manual
            };

            if (ownerHandle != nint.Zero)
            {
                try
                {
                    // WindowInteropHelper lets a Win32 handle own the WPF window, which keeps the
                    // toast above that native window.
                    new WindowInteropHelper(dialog).Owner = ownerHandle;
                }
                catch
                {
                    // Owner handle may no longer be valid
                }
            }

            // Runs on every size change, not once, so the corner stays anchored. Example: a work
            // area right edge of 1920 and a width of 300 give Left = 1920 - 300 - 24 = 1596.
            dialog.SizeChanged += (_, _) =>
            {
                // After size-to-content has measured the toast (manual location): bottom right of the work area.
                dialog.Left = System.Windows.SystemParameters.WorkArea.Right - dialog.ActualWidth - MarginFromEdge;
                dialog.Top = System.Windows.SystemParameters.WorkArea.Bottom - dialog.ActualHeight - MarginFromEdge;
            };

            try
            {
                dialog.Icon = PluginIcons.WindowIcon;
            }
            catch
            {
                // Pack URI may fail in some contexts
            }

            // Icon + text inside one white rounded card
            var content = new Grid { Margin = new Thickness(12, 10, 12, 10) };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            try
            {
                var icon = new Image
                {
                    Source = PluginIcons.WindowIcon,
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalAlignment = VerticalAlignment.Top
                };
                Grid.SetColumn(icon, 0);
                content.Children.Add(icon);
            }
            catch
            {
                // Pack URI may fail in some contexts
            }

            var text = new TextBlock
            {
                Text = message.Trim(),
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 360
            };
            Grid.SetColumn(text, 1);
            content.Children.Add(text);

            var border = new Border
            {
                Background = Brushes.White,
                BorderBrush = ToastBrushes.BorderBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                SnapsToDevicePixels = true,
                Child = content
            };
            dialog.Content = border;

            // A left click anywhere on the toast closes it through the same path as the timer.
            dialog.MouseLeftButtonDown += (_, _) => ClosePrevious();

            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(AutoCloseSeconds)
            };
            timer.Tick += (_, _) =>
            {
                // Stopped first so the timer fires only once.
                timer.Stop();
                ClosePrevious();
            };
            dialog.Closed += (_, _) =>
            {
                timer.Stop();
                // The reference check keeps a late Closed event from an older toast from clearing
                // a newer one; ClosePrevious has already set the field to null when it is the
                // closer.
                if (ReferenceEquals(_current, dialog))
                    _current = null;
            };

            _current = dialog;
            dialog.Show();
            timer.Start();
        }
    }

    private static Window? _current;

    private static void ClosePrevious()
    {
        // Reading and clearing the field before Close means the Closed handler and any nested call
        // see no current toast; exceptions from Close are swallowed.
        var w = _current;
        _current = null;
        if (w is null)
            return;
        try
        {
            w.Close();
        }
        catch
        {
            // Already closed
        }
    }
}

internal static class ToastBrushes
{
    public static readonly SolidColorBrush BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCC, 0xCC, 0xCC));
}
