/*
 * Shows the Windows shell folder selection dialog by creating the shell's FileOpenDialog COM class
 * and casting it to a hand-declared IFileDialog. The dialog is set to accept only existing
 * file-system folders, and the chosen folder's path is read through IShellItem. PickFolder owns
 * the dialog object from creation until its release. It returns null when Show reports anything
 * other than success.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Updates;

/// <summary>Windows Vista+ style folder picker based on <c>IFileDialog</c>.</summary>
internal static class FolderPicker
{
    /// <summary>
    /// Supplies the dialog's owner handle: the active window attached to the calling thread, or
    /// zero if that thread has none.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();


    /// <summary>Shows Windows folder picker dialog.</summary>
    /// <returns>Selected folder path or <c>null</c>.</returns>
    public static string? PickFolder(string title)
    {
        // Creating the ComImport class instantiates the COM object, and the cast queries it for
        // the IFileDialog interface.
        var dialog = (IFileDialog)new FileOpenDialog();
        try
        {
            dialog.SetTitle(title);
            // The combined flags limit the choice to folders that exist and have a file-system
            // path, so GetDisplayName below can return a plain path.
            dialog.SetOptions(FolderPickerOptions.ForceFileSystem | FolderPickerOptions.PathMustExist | FolderPickerOptions.PickFolders);
            // Show is marked PreserveSig, so its HRESULT comes back as an int instead of an
            // exception, and any nonzero result, cancellation included, yields null.
            if (dialog.Show(GetActiveWindow()) != 0)
                return null; // cancelled

            // GetResult and GetDisplayName lack PreserveSig, so a failing HRESULT here surfaces as
            // a COMException after the finally block runs.
            dialog.GetResult(out var item);
            item.GetDisplayName(ShellItemNameForm.FileSysPath, out var path);
            return path;
        }
        finally
        {
            // Releases the runtime callable wrapper on every exit path, including cancellation and
            // exceptions.
            Marshal.FinalReleaseComObject(dialog);
        }
    }


    #region Native interop

    #region IShellItem

    /// <summary>
    /// Members map to COM vtable slots in declaration order, so none may be reordered or removed,
    /// even though only GetDisplayName is called.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    private interface IShellItem
    {
        void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);

        void GetParent(out IShellItem ppsi);

        void GetDisplayName(ShellItemNameForm sigdnName,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

        void Compare(IShellItem psi, uint hint, out int piOrder);
    }

    #endregion

    #region ShellItemNameForm

    private enum ShellItemNameForm : uint
    {
        FileSysPath = 0x80058000,
    }

    #endregion

    #region IFileDialog

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("42F85136-DB7E-439C-85F1-E4075D135FC8")]
    private interface IFileDialog
    {
        /// <summary>
        /// Show comes first because IFileDialog derives from IModalWindow, whose single method
        /// takes the first vtable slot. The remaining methods follow in slot order and must stay in
        /// place even though most are unused.
        /// </summary>
        [PreserveSig]
        int Show(IntPtr parent); // IModalWindow

        void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);

        void SetFileTypeIndex(uint iFileType);
        void GetFileTypeIndex(out uint piFileType);

        void Advise(IntPtr pfde, out uint pdwCookie);
        void Unadvise(uint dwCookie);

        void SetOptions(FolderPickerOptions fos);
        void GetOptions(out FolderPickerOptions pfos);

        void SetDefaultFolder(IShellItem psi);
        void SetFolder(IShellItem psi);
        void GetFolder(out IShellItem ppsi);

        void GetCurrentSelection(out IShellItem ppsi);

        void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);

        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

        void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
        void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

        void GetResult(out IShellItem ppsi);
        void AddPlace(IShellItem psi, int fdap);

        void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

        void Close(int hr);

        void SetClientGuid(ref Guid guid);

        void ClearClientData();

        void SetFilter(IntPtr pFilter);

        void GetFilter(out IntPtr ppFilter);

        void GetSelectedItems(out IntPtr ppsai);
    }

    #endregion

    #region FolderPickerOptions

    /// <summary>
    /// Values are combined bitwise and passed unchanged to SetOptions.
    /// </summary>
    [Flags]
    private enum FolderPickerOptions : uint
    {
        ForceFileSystem = 0x00000040, // FOS_FORCEFILESYSTEM
        PathMustExist = 0x00000800, // FOS_PATHMUSTEXIST
        PickFolders = 0x00000020, // FOS_PICKFOLDERS
    }

    #endregion

    #region FileOpenDialog

    /// <summary>
    /// An empty ComImport class whose Guid gives the CLSID the runtime uses to create the COM
    /// object when PickFolder calls new.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport]
    private class FileOpenDialog
    {
    }

    #endregion

    #endregion
}
