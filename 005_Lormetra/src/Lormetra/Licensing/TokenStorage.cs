/*
 * Persists one license token string per product id as a file under the user's local application
 * data, encrypted with Windows DPAPI for the current user. Save encrypts UTF-8 bytes with entropy
 * derived from the product id, and Load must be given the same id to decrypt. Every public method
 * derives the file path through the same helpers. Blank ids throw on save, while the other methods
 * return null, return false or do nothing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lormetra.Licensing
{
    /// <summary>
    /// DPAPI (CurrentUser) encrypted token storage at
    /// %LOCALAPPDATA%\Lormetra\{ProductId}\.lormetra-license-token.
    /// </summary>
    public static class TokenStorage
    {
        private const string TokenFileName = ".lormetra-license-token";
        private const string StorageFolderName = "Lormetra";

        public static void SaveToken(string productId, string tokenString)
        {
            // Whitespace-only ids and tokens are rejected too, each with ArgumentNullException
            // naming the parameter.
            if (string.IsNullOrWhiteSpace(productId))
            {
                throw new ArgumentNullException("productId");
            }

            if (string.IsNullOrWhiteSpace(tokenString))
            {
                throw new ArgumentNullException("tokenString");
            }

            string filePath = GetTokenFilePath(productId);
            string directory = Path.GetDirectoryName(filePath);
            // Creates the product folder and any missing parents on first save.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            byte[] plain = Encoding.UTF8.GetBytes(tokenString);
            byte[] encrypted = ProtectedData.Protect(plain, GetEntropy(productId), DataProtectionScope.CurrentUser);
            // Replaces any existing token file in full.
            File.WriteAllBytes(filePath, encrypted);
        }

        public static string LoadToken(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId))
            {
                return null;
            }

            string filePath = GetTokenFilePath(productId);
            if (!File.Exists(filePath))
            {
                return null;
            }

            // Corrupt data, a file encrypted by another Windows user or a read failure all give
            // null, the same result as having no token. Other exceptions, such as
            // UnauthorizedAccessException, propagate.
            try
            {
                byte[] encrypted = File.ReadAllBytes(filePath);
                byte[] plain = ProtectedData.Unprotect(encrypted, GetEntropy(productId), DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static void DeleteToken(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId))
            {
                return;
            }

            string filePath = GetTokenFilePath(productId);
            if (File.Exists(filePath))
            {
                // An IOException, for example from a locked file, is swallowed, so the token file
                // may remain.
                try
                {
                    File.Delete(filePath);
                }
                catch (IOException)
                {
                }
            }
        }

        public static bool HasStoredToken(string productId)
        {
            // Only checks that the file exists; LoadToken may still fail to decrypt it and return
            // null.
            return !string.IsNullOrWhiteSpace(productId) && File.Exists(GetTokenFilePath(productId));
        }

        private static string GetTokenFilePath(string productId)
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The file lives at LocalApplicationData\Lormetra\<sanitized product
            // id>\.lormetra-license-token.
            return Path.Combine(localAppData, StorageFolderName, SanitizeProductId(productId), TokenFileName);
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 hash of a fixed prefix plus the raw, unsanitized id, binding
        /// the ciphertext to that exact id.
        /// </summary>
        private static byte[] GetEntropy(string productId)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes("lormetra-licensing-entropy:" + productId));
            }
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name with '_', so "a/b" and "a_b"
        /// share one folder. Their entropies differ, so each makes the other's token unreadable.
        /// </summary>
        private static string SanitizeProductId(string productId)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder builder = new StringBuilder(productId.Length);
            foreach (char c in productId)
            {
                builder.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            }

            return builder.ToString();
        }
    }
}
