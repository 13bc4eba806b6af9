/*
 * Lists and describes the visible top-level windows on the desktop and answers single queries
 * about processes. TopLevel enumerates windows in stacking order. WindowsOf keeps those of one
 * process, turns each into a ScreenWindow through Describe and drops small ones. TopFirst reuses
 * the same enumeration to rank processes, while Inspect and IsHung answer one question each. No
 * state is kept between calls, so every call sees the desktop as it is at that moment.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Lormetra.Mcp.Adapter.Diagnostics;
using Lormetra.Mcp.Adapter.Routing;

namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>
/// The desktop's top-level windows through the Win32 API (user32, dwmapi): which windows a
/// process has, their stacking order, and whether they answer. Windows only; elsewhere the first
/// call fails with the platform's DllNotFoundException. <see cref="Inspect"/> reads the process
/// table and works everywhere.
/// </summary>
internal sealed class Win32Windows : IWindowSource, IWindowOrder, IRevitProbe
{
    /// <summary>
    /// A window must be strictly wider and strictly taller than this to count; WindowsOf drops the
    /// rest.
    /// </summary>
    private const int MinSize = 100;

    public ScreenArea VirtualScreen =>
        new(GetSystemMetrics(76), GetSystemMetrics(77), GetSystemMetrics(78), GetSystemMetrics(79));

    /// <summary>
    /// Describe runs only for the process's own windows, so the size filter applies to the DWM
    /// frame, or the plain rectangle, that it returns.
    /// </summary>
    public IReadOnlyList<ScreenWindow> WindowsOf(int processId) =>
        [.. TopLevel().Where(w => w.ProcessId == processId).Select(w => Describe(w.Handle))
            .Where(w => w.Width > MinSize && w.Height > MinSize)];

    public IReadOnlyList<ScreenWindow> Windows(int processId) => WindowsOf(processId);

    public IReadOnlyList<int> TopFirst(IReadOnlyCollection<int> processIds)
    {
        // EnumWindows walks the windows top of the stack first, so the first window of a process
        // places it.
        var ordered = TopLevel().Select(w => w.ProcessId).Where(processIds.Contains).Distinct().ToList();
        // Processes with no visible window keep their input order at the end. Example: ids 10, 20,
        // 30 with windows stacked 20, 5, 10, 20 give 20, 10, 30.
        ordered.AddRange(processIds.Where(id => !ordered.Contains(id)));
        return ordered;
    }

    /// <summary>Throws ArgumentException when no process has this id any more.</summary>
    public RevitProcessInfo Inspect(int processId)
    {
        using var process = Process.GetProcessById(processId);
        DateTimeOffset? started = null;
        // StartTime can throw when the process has exited or cannot be accessed; the start then
        // stays null instead of failing the whole lookup.
        try { started = process.StartTime; } catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception) { }
        return new RevitProcessInfo(started, process.WorkingSet64, process.HandleCount);
    }

    public bool IsHung(long windowHandle) => IsHungAppWindow(new IntPtr(windowHandle));

    private static List<(IntPtr Handle, int ProcessId)> TopLevel()
    {
        var windows = new List<(IntPtr, int)>();
        EnumWindows((handle, _) =>
        {
            if (IsWindowVisible(handle))
            {
                GetWindowThreadProcessId(handle, out var processId);
                windows.Add((handle, (int)processId));
            }
            // Returning true keeps the enumeration going through every window; hidden windows are
            // skipped without ending it.
            return true;
        }, IntPtr.Zero);
        return windows;
    }

    private static ScreenWindow Describe(IntPtr handle)
    {
        // The frame DWM draws, without the invisible resize border; the plain rectangle otherwise.
        if (DwmGetWindowAttribute(handle, 9, out Rect frame, Marshal.SizeOf<Rect>()) != 0) GetWindowRect(handle, out frame);
        DwmGetWindowAttribute(handle, 14, out int cloaked, sizeof(int));
        // One extra character of room for the terminating null, so the full title fits.
        var title = new StringBuilder(GetWindowTextLength(handle) + 1);
        GetWindowText(handle, title, title.Capacity);
        var className = new StringBuilder(256);
        // Class names longer than the 256-character buffer are cut off.
        GetClassName(handle, className, className.Capacity);
        return new ScreenWindow(handle.ToInt64(), GetWindow(handle, 4).ToInt64(), title.ToString(), className.ToString(),
            frame.Left, frame.Top, frame.Right - frame.Left, frame.Bottom - frame.Top,
            IsIconic(handle), cloaked != 0, IsWindowEnabled(handle));
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Rect
    {
        public int Left, Top, Right, Bottom;
    }

    private delegate bool EnumWindowsProc(IntPtr handle, IntPtr parameter);

    [DllImport("user32.dll")] private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr parameter);
    [DllImport("user32.dll")] private static extern bool IsWindowVisible(IntPtr handle);
    [DllImport("user32.dll")] private static extern bool IsWindowEnabled(IntPtr handle);
    [DllImport("user32.dll")] private static extern bool IsIconic(IntPtr handle);
    [DllImport("user32.dll")] private static extern bool IsHungAppWindow(IntPtr handle);
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(IntPtr handle, out uint processId);
    [DllImport("user32.dll")] private static extern IntPtr GetWindow(IntPtr handle, uint command);
    [DllImport("user32.dll")] internal static extern bool GetWindowRect(IntPtr handle, out Rect rect);
    [DllImport("user32.dll")] private static extern int GetSystemMetrics(int index);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowTextLength(IntPtr handle);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(IntPtr handle, StringBuilder text, int max);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetClassName(IntPtr handle, StringBuilder text, int max);
    /// <summary>
    /// Two overloads of the same export let the attribute be read straight into a Rect or an int.
    /// </summary>
    [DllImport("dwmapi.dll")] internal static extern int DwmGetWindowAttribute(IntPtr handle, int attribute, out Rect value, int size);
    [DllImport("dwmapi.dll")] private static extern int DwmGetWindowAttribute(IntPtr handle, int attribute, out int value, int size);
}
