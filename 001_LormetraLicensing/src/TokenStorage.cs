/*
 * Stores a license token per product id, encrypted with Windows DPAPI for the current user, under
 * local application data, with a plain-text cached activation count beside it. Both files go in a
 * folder named after the product id, with characters that are not valid in file names replaced.
 * The token is encrypted with entropy derived from the product id, so it decrypts only for the
 * same user and the same id. Load methods swallow read and decryption failures and return null or
 * zero, so callers see an unreadable file the same way as a missing one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lormetra.Licensing;

/// <summary>
/// DPAPI token storage per product id.
/// </summary>
public static class TokenStorage
{
    private const string TokenFileName = ".lormetra-license-token";
    private const string StorageFolderName = "Lormetra";
    private const string CachedCountFileName = ".lormetra-license-count";

    public static void SaveToken(string productId, string tokenString)
    {
        // Save rejects blank ids and tokens by throwing, while the load, delete and check methods
        // treat a blank id as "nothing stored".
        if (string.IsNullOrWhiteSpace(productId)) throw new ArgumentNullException(nameof(productId));
        if (string.IsNullOrWhiteSpace(tokenString)) throw new ArgumentNullException(nameof(tokenString));

        string filePath = GetTokenFilePath(productId);
        string directory = Path.GetDirectoryName(filePath)!;
        // CreateDirectory builds the whole chain, so the first save for any product also creates
        // the shared storage folder.
        if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

        byte[] data = Encoding.UTF8.GetBytes(tokenString);
        // CurrentUser scope plus the per-product entropy means another Windows user, or the same
        // bytes loaded under a different product id, cannot decrypt the file.
        byte[] encrypted = ProtectedData.Protect(data, GetEntropy(productId), DataProtectionScope.CurrentUser);
        File.WriteAllBytes(filePath, encrypted);
    }

    public static string? LoadToken(string productId)
    {
        if (string.IsNullOrWhiteSpace(productId)) return null;

        string filePath = GetTokenFilePath(productId);
        if (!File.Exists(filePath)) return null;

        try
        {
            byte[] encrypted = File.ReadAllBytes(filePath);
            byte[] decrypted = ProtectedData.Unprotect(encrypted, GetEntropy(productId), DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }
        catch (CryptographicException)
        {
            // A file that is corrupted, belongs to another user or was encrypted under other
            // entropy ends up here and reads as no token.
            return null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    public static void DeleteToken(string productId)
    {
        if (string.IsNullOrWhiteSpace(productId)) return;

        string filePath = GetTokenFilePath(productId);
        if (File.Exists(filePath))
        {
            try { File.Delete(filePath); } catch (IOException) { }
        }
        // The cached count is removed along with the token, so no activation count is left behind
        // for a product whose token is gone.
        string countPath = GetCountFilePath(productId);
        if (File.Exists(countPath))
        {
            try { File.Delete(countPath); } catch (IOException) { }
        }
    }

    public static void SaveCachedActivations(string productId, int activationsUsed)
    {
        // Zero or negative counts are never written and any write failure is swallowed, so the
        // count cache is best effort.
        if (string.IsNullOrWhiteSpace(productId) || activationsUsed <= 0) return;
        try
        {
            string countPath = GetCountFilePath(productId);
            string directory = Path.GetDirectoryName(countPath)!;
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(countPath, activationsUsed.ToString());
        }
        catch { }
    }

    public static int LoadCachedActivations(string productId)
    {
        if (string.IsNullOrWhiteSpace(productId)) return 0;
        try
        {
            string countPath = GetCountFilePath(productId);
            // A missing file, non-numeric text and non-positive values all fall through to 0,
            // which matches the values SaveCachedActivations refuses to store.
            if (File.Exists(countPath) && int.TryParse(File.ReadAllText(countPath), out int cached) && cached > 0)
            {
                return cached;
            }
        }
        catch { }
        return 0;
    }

    private static string GetCountFilePath(string productId)
    {
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(appData, StorageFolderName, SanitizeProductId(productId), CachedCountFileName);
    }

    public static bool HasStoredToken(string productId)
    {
        if (string.IsNullOrWhiteSpace(productId)) return false;
        // This checks only that the file exists; the token may still fail to decrypt, and then
        // LoadToken returns null.
        return File.Exists(GetTokenFilePath(productId));
    }

    private static string GetTokenFilePath(string productId)
    {
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(appData, StorageFolderName, SanitizeProductId(productId), TokenFileName);
    }

    private static byte[] GetEntropy(string productId)
    {
        // The product id makes the entropy differ per product, and SHA-256 gives a fixed 32-byte
        // value whatever the id's length.
        byte[] key = Encoding.UTF8.GetBytes("lormetra-licensing-entropy:" + productId);
        return SHA256.HashData(key);
    }

    private static string SanitizeProductId(string productId)
    {
        // Each character from GetInvalidFileNameChars becomes '_', so "a/b" maps to folder "a_b";
        // two ids that map to one folder still use different entropy.
        char[] invalid = Path.GetInvalidFileNameChars();
        var builder = new StringBuilder(productId.Length);
        foreach (char c in productId)
            builder.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
        return builder.ToString();
    }
}
