namespace Lormetra.WhatsChanged.Core.Interfaces
{
    // Seam between the focus-dim gate and the UI layer, so the controller can be unit tested
    // without constructing real WPF. A concrete implementation shows the popup window.
    public interface IFocusNavigationPrompt
    {
        // Asks whether the plugin may open its own 3D view instead. elementLabel names the
        // element being navigated to; isSheetContext lets the wording call that out.
        bool PromptOpenPlugin3DView(string elementLabel, bool isSheetContext);
    }
}
