using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace App.Updates;

/// <summary>
/// Shows WPF dialogs modal to the host application's window.
/// </summary>
internal static class WindowDialogHelper
{
    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();


    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int processId);


    /// <summary>
    /// Shows the window as a modal to Revit's main window (falls back to centering on screen)
    /// and brings it to the front. Returns the dialog result.
    /// </summary>
    public static bool? ShowCentered(Window window)
    {
        var owner = GetRevitMainWindow();
        if (owner != IntPtr.Zero)
        {
            // Setting the native owner keeps the dialog above Revit and lets it center on that
            // window.
            new WindowInteropHelper(window).Owner = owner;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // Topmost is forced only while the dialog opens and then restored, so the window does not
        // stay above other applications.
        var topmost = window.Topmost;
        try
        {
            window.Topmost = true;
            window.ShowActivated = true;
            window.Activate();

            // Blocks until the window closes.
            return window.ShowDialog();
        }
        finally
        {
            window.Topmost = topmost; // restore the window's own setting
        }
    }


    /// <summary>The foreground window when it belongs to this process, otherwise the process' main window.</summary>
    private static IntPtr GetRevitMainWindow()
    {
        var process = Process.GetCurrentProcess();
        var main = process.MainWindowHandle;

        var foreground = GetForegroundWindow();
        // A foreground dialog of this process is preferred, so nested dialogs stack over the
        // active window and not over the main frame.
        if (foreground != IntPtr.Zero && foreground != main && IsOwnProcess(foreground, process.Id))
            return foreground;

        // Can be zero when the process has no main window; the caller then centers on screen.
        return main;
    }


    private static bool IsOwnProcess(IntPtr hWnd, int processId)
    {
        GetWindowThreadProcessId(hWnd, out var processIdOfWindow);

        return processIdOfWindow == processId;
    }
}
