/*
 * Starts the setup application and turns every unhandled exception on the UI thread into an error
 * message box.
 */
using System.Windows;
using System.Windows.Threading;

namespace Lormetra.ModelGuard.InitialConfiguration;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        base.OnStartup(e);
    }

    private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show(
            $"Something went wrong: {e.Exception.Message}",
            "Lormetra ModelGuard",
            MessageBoxButton.OK,
            MessageBoxImage.Error);
        // Marking the exception handled keeps the application running instead of letting WPF shut
        // it down.
        e.Handled = true;
    }
}
