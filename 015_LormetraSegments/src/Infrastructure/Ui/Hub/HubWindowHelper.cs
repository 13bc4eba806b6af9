using System.Windows;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>Hides the hub while the user picks in the model, and shows it again.</summary>
internal static class HubWindowHelper
{
    public static void Hide(Window window) => window?.Hide();

    public static void Show(Window window, bool activate)
    {
        if (window is null)
            return;
        window.Show();
        if (activate)
            window.Activate();
    }
}
