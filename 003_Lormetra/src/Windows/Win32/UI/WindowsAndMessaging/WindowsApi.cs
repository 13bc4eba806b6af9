using System;
using System.Runtime.InteropServices;

using Windows.Win32;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging;

[Flags]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.360+505d80fc4e.RR")]
internal enum QUEUE_STATUS_FLAGS : uint
{
    QS_HOTKEY = 0x0080,
    QS_KEY = 0x0001,
    QS_MOUSEMOVE = 0x0002,
    QS_MOUSEBUTTON = 0x0004,
    QS_MOUSE = QS_MOUSEMOVE | QS_MOUSEBUTTON,
    QS_RAWINPUT = 0x0400,
    QS_INPUT = 0x0400 | QS_MOUSE | QS_KEY,
    QS_PAINT = 0x0020,
    QS_TIMER = 0x0010,
    QS_POSTMESSAGE = 0x0008,
    QS_SENDMESSAGE = 0x0040,
    QS_ALLPOSTMESSAGE = 0x0100,
    QS_ALLEVENTS = QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT | QS_HOTKEY,
    QS_ALLINPUT = QS_ALLEVENTS | QS_SENDMESSAGE
}

[Flags]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.360+505d80fc4e.RR")]
internal enum MSG_WAIT_FOR_MULTIPLE_OBJECTS_EX_FLAGS : uint
{
    MWMO_NONE = 0x0000,
    MWMO_WAITALL = 0x0001,
    MWMO_ALERTABLE = 0x0002,
    MWMO_INPUTAVAILABLE = 0x0004
}

[StructLayout(LayoutKind.Sequential)]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.360+505d80fc4e.RR")]
internal struct MSG
{
    internal HWND hwnd;
    internal uint message;
    internal WPARAM wParam;
    internal LPARAM lParam;
    internal uint time;
    internal System.Drawing.Point pt;
}
