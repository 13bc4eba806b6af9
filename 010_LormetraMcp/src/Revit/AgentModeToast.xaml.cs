using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Lormetra.Mcp.Connect;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// The notice of the Agent Mode button: a small card in the lower right corner of Revit's main
/// window that never takes the focus and closes by itself after the notice's time. The no-activate
/// and corner placement are shared with <see cref="ActivityToast"/>.
/// </summary>
internal sealed partial class AgentModeToast : Window
{
    private const int GwlExStyle = -20;
    private const int WsExNoActivate = 0x08000000;
    private const int WsExToolWindow = 0x00000080;

    private readonly nint _owner;
    private readonly DispatcherTimer _timer = new();

    private AgentModeToast(AgentModeNotice notice, nint owner, Action openSettings, string settingsToolTip)
    {
        InitializeComponent();
        _owner = owner;
        Stripe.Background = new SolidColorBrush(notice.Kind switch
        {
            AgentModeNoticeKind.On => Color.FromRgb(46, 125, 50),
            AgentModeNoticeKind.Error => Color.FromRgb(163, 45, 45),
            _ => Color.FromRgb(200, 122, 90),
        });
        MessageText.Text = notice.Message;
        SetText(ActionText, notice.Action);
        SetText(HintText, notice.Hint);
        Gear.ToolTip = settingsToolTip;
        Gear.MouseLeftButtonUp += (_, e) =>
        {
            // Handled keeps the click from reaching the card, which closes on click.
            e.Handled = true;
            Close();
            openSettings();
        };
        MouseLeftButtonUp += (_, _) => Close();

        if (owner != IntPtr.Zero)
        {
            new WindowInteropHelper(this).Owner = owner;
        }
        SourceInitialized += (_, _) => NoActivate(this);
        Loaded += (_, _) => MoveToCorner(this, _owner);
        Closed += (_, _) => _timer.Stop();
        // A notice without a time stays until it is closed.
        if (notice.AutoClose is { } close)
        {
            _timer.Interval = close;
            _timer.Tick += (_, _) => Close();
            MouseEnter += (_, _) => _timer.Stop();
            MouseLeave += (_, _) => _timer.Start();
            _timer.Start();
        }
    }

    public static AgentModeToast Show(AgentModeNotice notice, nint owner, Action openSettings, string settingsToolTip)
    {
        var toast = new AgentModeToast(notice, owner, openSettings, settingsToolTip);
        toast.Show();
        return toast;
    }

    /// <summary>Keeps a shown window from taking the focus or a taskbar button.</summary>
    public static void NoActivate(Window window)
    {
        nint handle = new WindowInteropHelper(window).Handle;
        SetWindowLongPtr(handle, GwlExStyle, GetWindowLongPtr(handle, GwlExStyle) | WsExNoActivate | WsExToolWindow);
    }

    /// <summary>
    /// Places the window in the lower right corner of the owner's window (of the work area when
    /// there is no owner), converting screen pixels into the window's units.
    /// </summary>
    public static void MoveToCorner(Window window, nint owner)
    {
        double right, bottom;
        if (owner != IntPtr.Zero && GetWindowRect(owner, out NativeRect rect))
        {
            var fromDevice = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            Point corner = fromDevice.Transform(new Point(rect.Right, rect.Bottom));
            right = corner.X;
            bottom = corner.Y;
        }
        else
        {
            right = SystemParameters.WorkArea.Right;
            bottom = SystemParameters.WorkArea.Bottom;
        }
        window.Left = right - window.ActualWidth - 16;
        window.Top = bottom - window.ActualHeight - 40;
    }

    private static void SetText(System.Windows.Controls.TextBlock block, string? text)
    {
        block.Text = text ?? string.Empty;
        block.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct NativeRect
    {
        public int Left, Top, Right, Bottom;
    }

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint window, out NativeRect rect);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern nint GetWindowLongPtr(nint window, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern nint SetWindowLongPtr(nint window, int index, nint value);
}
