using System.Runtime.InteropServices;
using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// Reads a dialog and presses its buttons through Windows UI Automation on
/// the desktop thread.
///
/// Pressing uses the Invoke action, which has the effect of clicking the
/// button. Neither the mouse nor the keyboard is used, no input is sent to
/// Revit's own windows, and Revit's settings are not changed.
///
/// Buttons that UI Automation does not offer as Invoke cannot be pressed
/// here; the user is asked to press them.
///
/// Revit's dialogs are ordinary windows and are read like this.
/// </summary>
internal sealed class UiaDialogs : IDialogUi
{
    /// <summary>Far deeper than Revit dialog trees go, short enough to stay within budget.</summary>
    private const int MaxDepth = 8;

    /// <summary>
    /// Buttons, check boxes, links and label text never nest inside one
    /// another, so once one is collected its children are skipped: every
    /// element costs a cross-process call. A busy dialog is cut at the bound
    /// and flagged, like an overlong tree.
    /// </summary>
    private const int MaxElements = 300;
    private const int MaxNameLength = 300;

    /// <summary>
    /// Not among the named UiaInterop constants, so it is declared here.
    /// </summary>
    private const int IsPasswordPropertyId = 30019;

    public DialogSnapshot Read(ScreenWindow window)
    {
        try
        {
            var automation = UiaInterop.CreateAutomation();
            // The handle is a long in ScreenWindow; IntPtr carries it to the native call.
            UiaInterop.Check(automation.ElementFromHandle(new IntPtr(window.Handle), out var dialog));
            UiaInterop.Check(automation.CreateTrueCondition(out var all));

            var controls = new List<DialogControl>();
            var walk = new Walk(all, controls);
            Descend(dialog, depth: 0, inTitleBar: false, walk);

            // Defaults to 0 when unavailable, which never equals a real Revit process id, so the
            // caller's ownership check refuses the press.
            var processId = UiaInterop.Property<int>(dialog, UiaInterop.UIA_ProcessIdPropertyId, 0);
            var modal = UiaInterop.Property<bool>(dialog, UiaInterop.UIA_IsModalPropertyId, false);
            return new DialogSnapshot(processId, modal, controls, walk.Truncated);
        }
        catch (COMException ex)
        {
            throw Translate(ex, "read");
        }
    }

    public void Invoke(DialogSnapshot snapshot, DialogControl button)
    {
        // The token is the live element captured during Read; a control from any other source
        // cannot be pressed.
        if (button.Token is not UiaInterop.IUIAutomationElement element)
        {
            throw new DialogUiException("The button was not read through UI Automation, so it cannot be pressed.");
        }

        try
        {
            // A negative HRESULT or a missing pattern both mean no Invoke action is offered.
            if (element.GetCurrentPattern(UiaInterop.UIA_InvokePatternId, out var pattern) < 0
                || pattern is not UiaInterop.IUIAutomationInvokePattern invoke)
            {
                throw new DialogUiException("This button cannot be pressed through UI Automation (it has no Invoke action). Ask the user to press it.");
            }
            UiaInterop.Check(invoke.Invoke());
        }
        catch (COMException ex) when (ex.HResult == UiaInterop.ElementNotAvailable)
        {
            // The element is gone: the dialog may have just closed.
        }
        catch (COMException ex)
        {
            throw Translate(ex, "press");
        }
    }

    private static void Descend(UiaInterop.IUIAutomationElement parent, int depth, bool inTitleBar,
        Walk walk)
    {
        // Hitting the depth bound flags the snapshot as truncated rather than failing.
        if (depth >= MaxDepth)
        {
            walk.Truncated = true;
            return;
        }

        // A failed child lookup skips that subtree quietly instead of failing the whole read.
        if (parent.FindAll(UiaInterop.TreeScope_Children, walk.All, out var children) < 0)
        {
            return;
        }
        UiaInterop.Check(children.get_Length(out var length));

        for (var i = 0; i < length; i++)
        {
            // The count is shared across the whole recursion, so the 300 bound applies to the
            // dialog, not per level.
            if (walk.Count >= MaxElements)
            {
                walk.Truncated = true;
                return;
            }
            if (children.GetElement(i, out var child) < 0) continue;
            // Counted before its type is known, since every element read costs a cross-process
            // call.
            walk.Count++;

            var controlType = UiaInterop.Property<int>(child, UiaInterop.UIA_ControlTypePropertyId, 0);
            // Once inside a title bar, every descendant is marked as such, so caption buttons can
            // be told from dialog buttons.
            var insideTitleBar = inTitleBar || controlType == UiaInterop.UIA_TitleBarControlTypeId;

            if (KindOf(controlType) is { } kind)
            {
                walk.Controls.Add(Read(child, kind, insideTitleBar));
            }

            // A collected control's content is its own business.
            if (controlType is UiaInterop.UIA_ButtonControlTypeId or UiaInterop.UIA_CheckBoxControlTypeId
                or UiaInterop.UIA_ComboBoxControlTypeId or UiaInterop.UIA_EditControlTypeId
                or UiaInterop.UIA_HyperlinkControlTypeId or UiaInterop.UIA_RadioButtonControlTypeId
                or UiaInterop.UIA_TextControlTypeId)
            {
                continue;
            }

            Descend(child, depth + 1, insideTitleBar, walk);
        }
    }

    private static DialogControl Read(UiaInterop.IUIAutomationElement element, ControlKind kind, bool inTitleBar)
    {
        var password = UiaInterop.Property<bool>(element, IsPasswordPropertyId, false);
        // A password field's name is never read into the snapshot, so its content cannot reach the
        // model.
        var name = password
            ? string.Empty
            : Cut(UiaInterop.Property<string>(element, UiaInterop.UIA_NamePropertyId, string.Empty));
        var automationId = UiaInterop.Property<string>(element, UiaInterop.UIA_AutomationIdPropertyId, string.Empty);
        // Defaults to enabled when the property cannot be read.
        var enabled = UiaInterop.Property<bool>(element, UiaInterop.UIA_IsEnabledPropertyId, true);
        var offscreen = UiaInterop.Property<bool>(element, UiaInterop.UIA_IsOffscreenPropertyId, false);

        // Only check boxes and radio buttons get a checked state; an indeterminate or unreadable
        // toggle becomes null.
        bool? isChecked = kind is ControlKind.CheckBox or ControlKind.RadioButton
            ? UiaInterop.Property<int>(element, UiaInterop.UIA_ToggleToggleStatePropertyId, -1) switch
            {
                UiaInterop.UIA_ToggleStateOff => false,
                UiaInterop.UIA_ToggleStateOn => true,
                _ => null,
            }
            : null;

        return new DialogControl(
            kind,
            name,
            automationId,
            enabled,
            isChecked,
            inTitleBar,
            password,
            offscreen,
            element);
    }

    /// <summary>The controls worth returning, by UI Automation control type; everything else is ignored.</summary>
    private static ControlKind? KindOf(int controlType) => controlType switch
    {
        UiaInterop.UIA_ButtonControlTypeId => ControlKind.Button,
        UiaInterop.UIA_CheckBoxControlTypeId => ControlKind.CheckBox,
        UiaInterop.UIA_RadioButtonControlTypeId => ControlKind.RadioButton,
        UiaInterop.UIA_ComboBoxControlTypeId => ControlKind.ComboBox,
        UiaInterop.UIA_EditControlTypeId => ControlKind.Edit,
        UiaInterop.UIA_HyperlinkControlTypeId => ControlKind.Hyperlink,
        UiaInterop.UIA_TextControlTypeId => ControlKind.Text,
        _ => null,
    };

    private static string Cut(string name) =>
        name.Length <= MaxNameLength ? name : name[..MaxNameLength];

    private static DialogUiException Translate(COMException ex, string action)
    {
        return ex.HResult switch
        {
            UiaInterop.ElementNotAvailable => new DialogUiException(
                $"The dialog or its button is gone ({action} failed): it may have just closed. Call lormetra_dialogs again.", ex),
            UiaInterop.AccessDenied => new DialogUiException(
                $"Windows refused to {action} this dialog (access denied). Revit may run as administrator while the AI client does not. Ask the user to restart Revit normally or press the button.", ex),
            _ => new DialogUiException($"Windows UI Automation could not {action} the dialog (error 0x{ex.HResult:X8}).", ex),
        };
    }

    /// <summary>What one walk of a dialog collects, referenced by the recursion.</summary>
    private sealed class Walk
    {
        public Walk(UiaInterop.IUIAutomationCondition all, List<DialogControl> controls)
        {
            All = all;
            Controls = controls;
        }

        public UiaInterop.IUIAutomationCondition All { get; }
        public List<DialogControl> Controls { get; }
        public int Count { get; set; }
        public bool Truncated { get; set; }
    }
}
