/*
 * Declares by hand the COM surface of Windows UI Automation that the dialog tools call, together
 * with the numeric identifiers they pass to it. CreateAutomation makes the root automation object.
 * From it a caller gets an element from a window handle, lists its children with FindAll under a
 * true condition, reads properties through Property and presses through the invoke pattern. Every
 * method keeps its HRESULT (PreserveSig), so callers test it for a negative value or pass it to
 * Check. Members declared without parameters only fill vtable slots so that later methods land at
 * the right position; their signatures are not the real ones, so they must not be called.
 */
using System.Runtime.InteropServices;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// The part of Windows UI Automation (UIAutomationCore, COM) the dialog and UI-read tools use,
/// declared by hand: the interfaces in their vtable order up to the last method called, with
/// HRESULT returns. Windows only; elsewhere creating the automation object fails.
/// </summary>
internal static class UiaInterop
{
    /// <summary>
    /// Children scope searches only the direct children of an element, not deeper descendants.
    /// </summary>
    public const int TreeScope_Children = 2;
    /// <summary>
    /// These identifiers are passed to GetCurrentPattern and GetCurrentPropertyValue, or compared
    /// with a control's type, as UI Automation defines them.
    /// </summary>
    public const int UIA_InvokePatternId = 10000;
    public const int UIA_ProcessIdPropertyId = 30002;
    public const int UIA_ControlTypePropertyId = 30003;
    public const int UIA_NamePropertyId = 30005;
    public const int UIA_IsEnabledPropertyId = 30010;
    public const int UIA_AutomationIdPropertyId = 30011;
    public const int UIA_ClassNamePropertyId = 30012;
    public const int UIA_IsOffscreenPropertyId = 30022;
    public const int UIA_ValueValuePropertyId = 30045;
    public const int UIA_IsModalPropertyId = 30077;
    public const int UIA_ToggleToggleStatePropertyId = 30086;
    public const int UIA_ButtonControlTypeId = 50000;
    public const int UIA_CheckBoxControlTypeId = 50002;
    public const int UIA_ComboBoxControlTypeId = 50003;
    public const int UIA_EditControlTypeId = 50004;
    public const int UIA_HyperlinkControlTypeId = 50005;
    public const int UIA_RadioButtonControlTypeId = 50013;
    public const int UIA_TextControlTypeId = 50020;
    public const int UIA_TitleBarControlTypeId = 50037;
    /// <summary>
    /// Compared with the value read through UIA_ToggleToggleStatePropertyId to tell a checked
    /// control from an unchecked one.
    /// </summary>
    public const int UIA_ToggleStateOff = 0;
    public const int UIA_ToggleStateOn = 1;

    /// <summary>UIA_E_ELEMENTNOTAVAILABLE: the element is gone.</summary>
    public const int ElementNotAvailable = unchecked((int)0x80040201);

    /// <summary>E_ACCESSDENIED.</summary>
    public const int AccessDenied = unchecked((int)0x80070005);

    /// <summary>
    /// The class id of the CUIAutomation coclass, from which CreateAutomation builds the root
    /// object.
    /// </summary>
    private static readonly Guid CUIAutomation = new("ff48dba4-60ef-4201-aa87-54103eef594e");

    public static IUIAutomation CreateAutomation()
    {
        var type = Type.GetTypeFromCLSID(CUIAutomation, throwOnError: true)!;
        // The cast asks the COM object for the interface whose IID is declared on IUIAutomation.
        return (IUIAutomation)Activator.CreateInstance(type)!;
    }

    /// <summary>Turns a failed HRESULT into its COMException.</summary>
    public static void Check(int hresult)
    {
        // Only a negative HRESULT is a failure, so S_FALSE (1) passes as success.
        if (hresult < 0) Marshal.ThrowExceptionForHR(hresult);
    }

    /// <summary>A current property of an element, or the fallback when it is not there or not of the type.</summary>
    public static T Property<T>(IUIAutomationElement element, int propertyId, T fallback)
    {
        // A failed read and a value of another type both give the fallback: Property<string> on a
        // property that comes back empty (null) returns the fallback.
        if (element.GetCurrentPropertyValue(propertyId, out var value) < 0) return fallback;
        return value is T typed ? typed : fallback;
    }

    /// <summary>
    /// InterfaceIsIUnknown makes the first declared method follow the three IUnknown slots, so the
    /// order below must match the native interface exactly.
    /// </summary>
    [ComImport, Guid("30cbe57d-d9d0-452a-ab13-7ac5ac4825ee"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomation
    {
        [PreserveSig] int CompareElements();
        [PreserveSig] int CompareRuntimeIds();
        [PreserveSig] int GetRootElement();
        /// <summary>
        /// The only methods called here are ElementFromHandle and CreateTrueCondition; the other
        /// members before CreateTrueCondition only keep its slot in place.
        /// </summary>
        [PreserveSig] int ElementFromHandle(IntPtr hwnd, out IUIAutomationElement element);
        [PreserveSig] int ElementFromPoint();
        [PreserveSig] int GetFocusedElement();
        [PreserveSig] int GetRootElementBuildCache();
        [PreserveSig] int ElementFromHandleBuildCache();
        [PreserveSig] int ElementFromPointBuildCache();
        [PreserveSig] int GetFocusedElementBuildCache();
        [PreserveSig] int CreateTreeWalker();
        [PreserveSig] int get_ControlViewWalker();
        [PreserveSig] int get_ContentViewWalker();
        [PreserveSig] int get_RawViewWalker();
        [PreserveSig] int get_RawViewCondition();
        [PreserveSig] int get_ControlViewCondition();
        [PreserveSig] int get_ContentViewCondition();
        [PreserveSig] int CreateCacheRequest();
        /// <summary>
        /// The last method declared; slots after it are never reached, so the interface may stop
        /// here.
        /// </summary>
        [PreserveSig] int CreateTrueCondition(out IUIAutomationCondition condition);
    }

    [ComImport, Guid("d22108aa-8ac5-49a5-837b-37bbb3d7591e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationElement
    {
        [PreserveSig] int SetFocus();
        [PreserveSig] int GetRuntimeId();
        [PreserveSig] int FindFirst();
        [PreserveSig] int FindAll(int scope, IUIAutomationCondition condition, out IUIAutomationElementArray found);
        [PreserveSig] int FindFirstBuildCache();
        [PreserveSig] int FindAllBuildCache();
        [PreserveSig] int BuildUpdatedCache();
        /// <summary>
        /// UnmanagedType.Struct marshals the VARIANT to an object, and an empty VARIANT arrives as
        /// null.
        /// </summary>
        [PreserveSig] int GetCurrentPropertyValue(int propertyId, [MarshalAs(UnmanagedType.Struct)] out object? value);
        [PreserveSig] int GetCurrentPropertyValueEx();
        [PreserveSig] int GetCachedPropertyValue();
        [PreserveSig] int GetCachedPropertyValueEx();
        [PreserveSig] int GetCurrentPatternAs();
        [PreserveSig] int GetCachedPatternAs();
        /// <summary>
        /// The pattern arrives as a bare IUnknown; casting it to IUIAutomationInvokePattern asks
        /// the object for that interface.
        /// </summary>
        [PreserveSig] int GetCurrentPattern(int patternId, [MarshalAs(UnmanagedType.IUnknown)] out object? pattern);
    }

    [ComImport, Guid("14314595-b4bc-4055-95f2-58f2e42c9855"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationElementArray
    {
        /// <summary>
        /// Read the length first, then call GetElement for each index from 0 to length − 1.
        /// </summary>
        [PreserveSig] int get_Length(out int length);
        [PreserveSig] int GetElement(int index, out IUIAutomationElement element);
    }

    /// <summary>
    /// Declares no methods: a condition is only handed back to FindAll as an opaque COM object.
    /// </summary>
    [ComImport, Guid("352ffba8-0973-437c-a61f-f64cafd81df9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationCondition
    {
    }

    [ComImport, Guid("fb377fbe-8ea6-46d5-9c73-6499642d3059"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationInvokePattern
    {
        [PreserveSig] int Invoke();
    }
}
