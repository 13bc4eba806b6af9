/*
 * Shows the justification window for a policy, centered, and reports whether the user confirmed
 * with acceptable text. justification is empty on cancel and when text is optional. A mandatory
 * text shorter than minTextLength, say 7 characters against 10, gives false while still returning
 * that text.
 */
using System.Windows;
using Lormetra.ModelGuard.Views;

namespace Enforcement
{
    public sealed class JustificationPrompt : App.Updates.DialogBase
    {
        public bool PromptJustification(
            string policyName,
            string message,
            int minTextLength,
            bool textIsMandatory,
            out string justification)
        {
            justification = string.Empty;

            JustifyWindow window = Lormetra.ModelGuard.Host.GetService<JustifyWindow>();
            window.Initialize(policyName, message, minTextLength, textIsMandatory);

            bool? result = App.Updates.WindowDialogHelper.ShowCentered(window);

            if (result != true)
                return false;

            justification = textIsMandatory ? window.JustificationText : string.Empty;

            return !textIsMandatory || justification.Length >= minTextLength;
        }
    }
}
