/*
 * Resolves DiagnosticService from Host, rejects unsupported view types, requires exactly one
 * selected element, then diagnoses it against the active view. ElementNotFound and ViewNotFound
 * are only logged. Visible ends with a message, and any other status opens the WhyHiddenView
 * dialog. The dialog only records a chosen fix in its view model's PendingFix. After ShowDialog
 * returns, that fix is applied through FixService and the element is reselected. Every message
 * picks its language from UseRussian at the moment it is built.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using HiddenReasons;
using Lormetra.Mcp.Revit;
using Lormetra.WhyHidden.Models;
using Lormetra.WhyHidden.ViewModels;
using Lormetra.WhyHidden.Views;
using Nice3point.Revit.Toolkit.External;
using Serilog;

namespace Lormetra.WhyHidden.Commands;

/// <summary>
/// Main entry point for the Why Hidden? ribbon button.
/// Checks the selected element against the active view for all known hiding
/// mechanisms, and opens a modal window with a plain-language verdict
/// plus optional one-click fixes.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class WhyHiddenCommand : ExternalCommand
{
    /// <summary>
    /// Expression-bodied, so UpdatePreferences is read again on every access rather than once per
    /// command.
    /// </summary>
    private static bool UseRussian => UpdatePreferences.UseRussian;

    public override void Execute()
    {
        var uiDoc = Application.ActiveUIDocument;
        var doc = uiDoc.Document;
        var activeView = doc.ActiveView;

        var visibilityService = Host.GetService<DiagnosticService>();

        // ── Guard: unsupported view type ────────────────────────────────────
        if (!visibilityService.IsViewTypeSupported(activeView.ViewType))
        {
            ShowUnsupportedViewMessage(activeView);
            return;
        }

        // ── Guard: nothing selected ──────────────────────────────────────────
        var selectedIds = uiDoc.Selection.GetElementIds();
        // Zero and several selected ids are rejected separately, so only a one-element selection
        // reaches diagnosis.
        if (selectedIds.Count == 0)
        {
            ShowInfoMessage(UseRussian
                ? "Элемент не выбран.\n\nВыберите элемент на любом виде, затем переключитесь на вид, где он скрыт, и нажмите кнопку Why Hidden снова."
                : "No element selected.\n\nSelect an element on any view, then switch to the view where it is hidden and click Why Hidden again.");
            return;
        }

        if (selectedIds.Count > 1)
        {
            ShowInfoMessage(UseRussian
                ? "Выбрано несколько элементов.\n\nВыберите ровно один элемент."
                : "More than one element selected.\n\nPlease select exactly one element.");
            return;
        }

        // Safe because the count is exactly one at this point.
        var elementId = selectedIds.First();

        // ── Diagnose ─────────────────────────────────────────────────────────
        var diagnosis = visibilityService.Diagnose(doc, elementId, activeView.Id, UseRussian);

        switch (diagnosis.Status)
        {
            // Diagnose can still report an unsupported view after the earlier guard; it gets the
            // same message.
            case DiagnosisStatus.UnsupportedView:
                ShowUnsupportedViewMessage(activeView);
                return;

            case DiagnosisStatus.ElementNotFound:
            case DiagnosisStatus.ViewNotFound:
                // The user sees nothing for these statuses; ids are logged as long values through
                // ElementIdExtensions.ToLong.
                Host.GetService<ILogger>().Warning(
                    "WhyHidden: diagnosis returned {Status} for element {ElementId} on view {ViewId}",
                    diagnosis.Status, ElementIdExtensions.ToLong(elementId), ElementIdExtensions.ToLong(activeView.Id));
                return;

            case DiagnosisStatus.Visible:
                var visibleElement = doc.GetElement(elementId);
                // An element whose Name is empty is shown by its id string instead, so the message
                // never contains empty quotes.
                var visibleName = visibleElement.Name.Length > 0
                    ? visibleElement.Name
                    : visibleElement.Id.ToString();
                ShowInfoMessage(UseRussian
                    ? $"Элемент «{visibleName}» ВИДИМ на текущем виде «{activeView.Name}».\n\nУбедитесь, что вы находитесь на нужном виде."
                    : $"Element «{visibleName}» is VISIBLE on the current view «{activeView.Name}».\n\nMake sure you are on the correct view.");
                return;

            // Every remaining status, meaning the element is hidden for some reason, continues to
            // the dialog.
            default:
                break;
        }

        // ── Show diagnosis window ────────────────────────────────────────────
        var element = doc.GetElement(elementId);
        var window = Host.GetService<WhyHiddenView>();
        // The view model must be initialized before the window is shown, since the dialog renders
        // diagnosis.Reasons.
        window.ViewModel.Initialize(element, activeView, diagnosis.Reasons);

        // Parent the window to the Revit main window so it stays above Revit.
        var helper = new System.Windows.Interop.WindowInteropHelper(window);
        // MainWindowHandle of the current process is Revit's main window, which becomes the
        // dialog's owner.
        helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
        window.ShowDialog();

        // Read only after the modal dialog closes; null means no fix was chosen, and nothing is
        // changed.
        var pendingFix = window.ViewModel.PendingFix;
        if (pendingFix is not null)
        {
            // The fix is applied to the same document, element and view that were diagnosed.
            var fixResult = Host.GetService<FixService>().Apply(
                doc, elementId, activeView.Id, pendingFix, UseRussian);

            if (!fixResult.Succeeded)
                ShowFixFailedMessage(fixResult.ErrorMessage);
            else
            {
                // Select the element so the user sees the result immediately.
                // Selecting may fail if the element is still not selectable in this view.
                try
                {
                    // Selection is only attempted after a successful fix; if it throws, the
                    // exception text is shown with the fix-failed prefix.
                    uiDoc.Selection.SetElementIds([elementId]);
                }
                catch (Exception exception)
                {
                    ShowFixFailedMessage(exception.Message);
                }
            }
        }
    }

    private static void ShowUnsupportedViewMessage(View activeView)
    {
        // ViewType is formatted by its enum name, e.g. «DraftingView».
        var message = UseRussian
            ? $"Тип вида «{activeView.ViewType}» не поддерживает анализ видимости.\n\n" +
              "Перейдите на план, разрез, фасад или 3D-вид."
            : $"View type «{activeView.ViewType}» does not support visibility analysis.\n\n" +
              "Please switch to a plan, section, elevation, or 3D view.";

        ShowInfoMessage(message);
    }

    private static void ShowInfoMessage(string message)
    {
        // App store packages show the message with no button; other builds add a button that
        // starts an update check.
        if (Lormetra.WhyHidden.Application.IsAppStorePackage)
        {
            PluginMessageWindow.Show(message, null, null);
            return;
        }

        // Copied to a local so the button's callback uses the language that was active when the
        // message was shown.
        var russian = UseRussian;
        PluginMessageWindow.Show(message,
            russian ? "Проверить обновления" : "Check for updates",
            () => UpdaterLauncher.CheckAndNotifyAsync(
                russian, Lormetra.WhyHidden.Application.RevitVersionNumber,
                Host.GetService<ILogger>()));
    }

    private static void ShowFixFailedMessage(string message)
    {
        // The whole text, prefix plus error, is passed as the message, with no extra button.
        var title = UseRussian
            ? "Не удалось применить исправление:\n" + message
            : "Failed to apply the fix:\n" + message;

        PluginMessageWindow.Show(title, null, null);
    }
}
