using System;
using System.Windows;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>Runs hub view-model changes on the hub window's UI thread.</summary>
internal static class HubUiSync
{
    /// <summary>Runs the action on the window's thread and waits for it.</summary>
    public static void Run(Window window, Action action)
    {
        if (window.Dispatcher.CheckAccess())
            action();
        else
            window.Dispatcher.Invoke(action);
    }

    /// <summary>Queues the action on the window's thread without waiting.</summary>
    public static void Post(Window window, Action action) => window.Dispatcher.BeginInvoke(action);
}
