/*
 * Loads the shared 32-pixel window icon from the plugin's packed resources on first use and hands
 * every caller the same image, frozen where possible.
 */
using System;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lormetra.Segments.UI.Dialogs;

/// <summary>Geteilte Plugin-Icons (z. B. Fenster-Titelleiste).</summary>
public static class PluginIcons
{
    public const string WindowIconPackUri =
        "pack://application:,,,/Lormetra.Segments;component/Resources/Icons/RibbonIcon32.png";

    /// <summary>
    /// Lazy defers loading until the first access, and in its default thread-safe mode it runs
    /// LoadWindowIcon at most once.
    /// </summary>
    private static readonly Lazy<ImageSource> WindowIconLazy = new(LoadWindowIcon);

    /// <summary>Segmentplatte-Icon für Fenster-Titelleiste (32&#160;px).</summary>
    public static ImageSource WindowIcon => WindowIconLazy.Value;

    private static ImageSource LoadWindowIcon()
    {
        // OnLoad caching reads the whole image when the frame is created, so the frame does not
        // keep the resource stream open.
        var frame = BitmapFrame.Create(
            new Uri(WindowIconPackUri, UriKind.Absolute),
            BitmapCreateOptions.None,
            BitmapCacheOption.OnLoad);
        // Freezing makes the image read-only and usable from threads other than the one that
        // created it.
        if (frame.CanFreeze)
            frame.Freeze();

        return frame;
    }
}
