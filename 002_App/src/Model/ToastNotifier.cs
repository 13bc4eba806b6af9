/*
 * Shows a small non-activating notification at the bottom-right of the work area that closes on
 * click or after four seconds. Show moves the work onto the application's dispatcher, and
 * BuildAndShow builds the window in code, positions it once laid out and starts its timer. The
 * static _current field holds the toast on screen, and each new toast first closes it through
 * CloseCurrent, so at most one is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Lormetra.Segments;

namespace Model;

public static class ToastNotifier
{
    private const double AutoCloseSeconds = 4;
    private const double MarginFromEdge = 24.0;

    /// <summary>
    /// Touched only on the dispatcher thread, or on the caller's thread when no application exists,
    /// because all access goes through Show's marshalling.
    /// </summary>
    private static Window? _current;

    public static void Show(string message, IntPtr ownerHandle = default)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        // Without a running WPF application there is no dispatcher, so the toast is built on the
        // calling thread.
        Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            BuildAndShow(message, ownerHandle);
        }
        else
        {
            dispatcher.BeginInvoke(new Action(() => BuildAndShow(message, ownerHandle)));
        }
    }

    private static void CloseCurrent()
    {
        // The field is cleared before Close so the Closed handler's identity check finds no match,
        // and errors from Close are swallowed so the next toast can still be shown.
        Window current = _current;
        _current = null;
        if (current != null)
        {
            try
            {
                current.Close();
            }
            catch
            {
            }
        }
    }

    private static void BuildAndShow(string message, IntPtr ownerHandle)
    {
        CloseCurrent();
        // WPF requires WindowStyle.None when AllowsTransparency is true; with the transparent
        // background only the rounded border is drawn. ShowActivated false leaves keyboard focus
        // where the user was working.
        Window dialog = new Window
        {
            Title = string.Empty,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 280.0,
            MaxWidth = 420.0,
            ShowInTaskbar = false,
            ShowActivated = false,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            WindowStartupLocation = WindowStartupLocation.Manual
        };
        // Setting the native owner handle keeps the toast above that window.
        if (ownerHandle != IntPtr.Zero)
        {
            try
            {
                new WindowInteropHelper(dialog).Owner = ownerHandle;
            }
            catch
            {
            }
        }
        // Failures loading the icon or image are ignored so the toast still appears, text only.
        try
        {
            dialog.Icon = n.A();
        }
        catch
        {
        }
        Grid grid = new Grid
        {
            Margin = new Thickness(12.0, 10.0, 12.0, 10.0)
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = GridLength.Auto
        });
        grid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1.0, GridUnitType.Star)
        });
        try
        {
            Image image = new Image
            {
                Source = n.A(),
                Width = 20.0,
                Height = 20.0,
                Margin = new Thickness(0.0, 0.0, 10.0, 0.0),
                VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);
        }
        catch
        {
        }
        // 360 for the text plus 30 for the icon column, 24 of grid margin and 2 of border totals
        // 416, inside the window's 420 maximum.
        TextBlock textBlock = new TextBlock
        {
            Text = message.Trim(),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 360.0
        };
        Grid.SetColumn(textBlock, 1);
        grid.Children.Add(textBlock);
        System.Windows.Controls.Border border = new System.Windows.Controls.Border
        {
            Background = Brushes.White,
            BorderBrush = o.BorderBrush,
            BorderThickness = new Thickness(1.0),
            CornerRadius = new CornerRadius(6.0),
            SnapsToDevicePixels = true,
            Child = grid
        };
        dialog.Content = border;
        dialog.MouseLeftButtonDown += delegate
        {
            CloseCurrent();
        };
        // ActualWidth and ActualHeight are known only after SizeToContent layout, so placement
        // waits for Loaded.
        dialog.Loaded += delegate
        {
            dialog.Left = SystemParameters.WorkArea.Right - dialog.ActualWidth - MarginFromEdge;
            dialog.Top = SystemParameters.WorkArea.Bottom - dialog.ActualHeight - MarginFromEdge;
        };
        DispatcherTimer dispatcherTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(AutoCloseSeconds)
        };
        dispatcherTimer.Tick += delegate
        {
            dispatcherTimer.Stop();
            CloseCurrent();
        };
        // Stopping the timer keeps an old toast's tick from closing a newer toast through
        // CloseCurrent; _current is cleared only if it still refers to this window.
        dialog.Closed += delegate
        {
            dispatcherTimer.Stop();
            if (_current == dialog)
            {
                _current = null;
            }
        };
        _current = dialog;
        dialog.Show();
        // The timer starts after Show, so the four seconds count from when the toast appears.
        dispatcherTimer.Start();
    }
}
