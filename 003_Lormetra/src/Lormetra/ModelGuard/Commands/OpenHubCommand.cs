/*
 * A ribbon command that reads the Shift key when it runs. With Shift held, it opens the licence
 * window, whose language switch reapplies the UI language. Otherwise it shows the hub MainWindow,
 * which Host creates anew on each request.
 */
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.Attributes;
using Lormetra.Licensing;
using Lormetra.Licensing.UI;
using Lormetra.ModelGuard.Core.Localization;
using Lormetra.ModelGuard.Views;
using Nice3point.Revit.Toolkit.External;

namespace Lormetra.ModelGuard.Commands;

/// <summary>
/// The ModelGuard button: opens the hub window; Shift + click opens the licence window instead.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class OpenHubCommand : ExternalCommand
{
    public override void Execute()
    {
        if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift))
        {
            var localization = Host.GetService<ILocalizationService>();
            var licenseWindow = new LicenseWindow(Host.GetService<LicenseManager>(), localization.IsReady());
            licenseWindow.LanguageChanged += (_, isRu) => localization.Apply(isRu ? UiLanguage.Russian : UiLanguage.English, true);
            WindowDialogHelper.ShowCentered(licenseWindow);
            // Returning here means a Shift+click never opens the hub as well.
            return;
        }

        WindowDialogHelper.ShowCentered(Host.GetService<MainWindow>());
    }
}
