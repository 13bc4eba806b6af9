/*
 * Checks an MSI in three stages: the file must exist, WinVerifyTrust must accept its Authenticode
 * signature, and the signer certificate's thumbprint must equal the expected one. Verify runs the
 * stages in that order, stops at the first one that fails, and returns its AuthenticodeStatus
 * inside an AuthenticodeResult. WinVerifyTrustFile copies the path into unmanaged memory laid out
 * like the native structures and frees it after the call. No state is kept between calls.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Lormetra.UpdateManager.Core;

/// <summary>Result of an Authenticode signature check for an MSI package.</summary>
public enum AuthenticodeStatus
{
    Valid,
    FileNotFound,
    Unsigned,
    WrongThumbprint,
    InvalidSignature,
}

/// <summary>Outcome of <see cref="AuthenticodeVerifier.Verify"/>.</summary>
public sealed class AuthenticodeResult
{
    public AuthenticodeResult(AuthenticodeStatus status)
    {
        Status = status;
    }

    public AuthenticodeStatus Status { get; }

    /// <summary>
    /// True only for Valid; every other status counts as not valid, including WrongThumbprint on a
    /// file whose signature WinVerifyTrust accepted.
    /// </summary>
    public bool IsValid => Status == AuthenticodeStatus.Valid;
}

/// <summary>
/// Checks an MSI's Authenticode signature with WinVerifyTrust, then the signer certificate's
/// thumbprint against the expected publisher. Windows only: elsewhere wintrust.dll cannot be loaded.
/// </summary>
public static class AuthenticodeVerifier
{
    /// <summary>
    /// The WinVerifyTrust result that Verify reports as Unsigned; any other non-zero result becomes
    /// InvalidSignature.
    /// </summary>
    private const int TrustNoSignature = unchecked((int)0x800B0100);
    private static readonly Guid GenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    public static AuthenticodeResult Verify(string path, string expectedThumbprint)
    {
        // A blank path returns before File.Exists and before any native call.
        if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path))
        {
            return new AuthenticodeResult(AuthenticodeStatus.FileNotFound);
        }

        var trust = WinVerifyTrustFile(path);
        if (trust == TrustNoSignature)
        {
            return new AuthenticodeResult(AuthenticodeStatus.Unsigned);
        }

        if (trust != 0)
        {
            return new AuthenticodeResult(AuthenticodeStatus.InvalidSignature);
        }

        try
        {
            // Reads the signer certificate embedded in the signed file; a CryptographicException
            // here is reported as Unsigned, not InvalidSignature.
            using var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            // Case is ignored, so an expected "ab12..." matches a thumbprint "AB12..."; a null
            // expectedThumbprint matches no certificate and gives WrongThumbprint.
            return new AuthenticodeResult(string.Equals(signer.Thumbprint, expectedThumbprint, StringComparison.OrdinalIgnoreCase)
                ? AuthenticodeStatus.Valid
                : AuthenticodeStatus.WrongThumbprint);
        }
        catch (CryptographicException)
        {
            return new AuthenticodeResult(AuthenticodeStatus.Unsigned);
        }
    }

    private static int WinVerifyTrustFile(string path)
    {
        var file = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = path };
        // The API takes the file info by pointer, so the struct is copied into an unmanaged block
        // that this method allocates and frees.
        var fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
        try
        {
            Marshal.StructureToPtr(file, fileInfo, false);
            // No UI, no revocation check, one file, no state kept between calls.
            var data = new WinTrustData
            {
                cbStruct = (uint)Marshal.SizeOf<WinTrustData>(),
                dwUIChoice = 2,
                fdwRevocationChecks = 0,
                dwUnionChoice = 1,
                pFile = fileInfo,
                dwStateAction = 0,
            };
            var action = GenericVerifyV2;
            return WinVerifyTrust(IntPtr.Zero, ref action, ref data);
        }
        finally
        {
            // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
            // wrote; it must run before FreeHGlobal releases the block it reads from.
            Marshal.DestroyStructure<WinTrustFileInfo>(fileInfo);
            Marshal.FreeHGlobal(fileInfo);
        }
    }

    [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid action, ref WinTrustData data);

    /// <summary>
    /// Field order and types must match the native structure, because the API reads it by position
    /// and checks its size through cbStruct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint cbStruct;
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustData
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public IntPtr pFile;
        public uint dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
        public IntPtr pSignatureSettings;
    }
}
