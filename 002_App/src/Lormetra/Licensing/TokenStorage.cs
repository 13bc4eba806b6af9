/*
 * Persists a license token per product under the local application data folder, encrypted with
 * Windows DPAPI for the current user using entropy derived from the product id, and keeps a
 * plain-text cache of the activation count beside it. Both files live in Lormetra\<product id with
 * invalid file-name characters replaced>, and the same path helpers locate them. Loading returns
 * null or 0 instead of throwing when a file is missing or unreadable, and DeleteToken removes both
 * files together.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Lormetra.Licensing
{
    // ── Хранение токена в защищённом файле (DPAPI) ───────────────────────────

    public static class TokenStorage
    {
        private const string TokenFileName = ".lormetra-license-token";
        private const string StorageFolderName = "Lormetra";
        private const string CachedCountFileName = ".lormetra-license-count";

        public static void SaveToken(string productId, string tokenString)
        {
            // Null or whitespace ids and tokens are rejected with ArgumentNullException, while the
            // other methods return quietly on such ids.
            if (string.IsNullOrWhiteSpace(productId)) throw new ArgumentNullException(nameof(productId));
            if (string.IsNullOrWhiteSpace(tokenString)) throw new ArgumentNullException(nameof(tokenString));

            var path = GetTokenFilePath(productId);
            var directory = Path.GetDirectoryName(path);
            // Creates the product folder on first save; an existing token file is overwritten.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            var data = Encoding.UTF8.GetBytes(tokenString);
            // CurrentUser scope means only the same Windows user can decrypt the file, and the
            // product-specific entropy must match again when unprotecting.
            var protected_ = ProtectedData.Protect(data, GetEntropy(productId), DataProtectionScope.CurrentUser);
            File.WriteAllBytes(path, protected_);
        }

        public static string? LoadToken(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId)) return null;

            var path = GetTokenFilePath(productId);
            if (!File.Exists(path)) return null;

            try
            {
                var protected_ = File.ReadAllBytes(path);
                // A token saved for another user or product, or a damaged file, makes Unprotect
                // throw CryptographicException, which is reported as no token; exception types
                // other than the two caught here propagate.
                var data = ProtectedData.Unprotect(protected_, GetEntropy(productId), DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (CryptographicException)
            {
                // Файл повреждён или от другого пользователя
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

            var path = GetTokenFilePath(productId);
            if (File.Exists(path))
            {
                try { File.Delete(path); }
                catch (IOException) { /* заблокирован — не важно */ }
            }

            // The cached count is removed together with the token so it cannot outlive it.
            var countPath = GetCountFilePath(productId);
            if (File.Exists(countPath))
            {
                try { File.Delete(countPath); }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Сохраняет актуальное число активаций в файл-кэш.
        /// </summary>
        public static void SaveCachedActivations(string productId, int activationsUsed)
        {
            // Non-positive counts are never written, and every exception is swallowed so a failed
            // write doesn't interrupt the caller.
            if (string.IsNullOrWhiteSpace(productId) || activationsUsed <= 0) return;
            try
            {
                var path = GetCountFilePath(productId);
                var dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                // Stored as plain decimal text, so 3 becomes "3", without DPAPI protection.
                File.WriteAllText(path, activationsUsed.ToString());
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Загружает последнее кэшированное число активаций. Если файла нет — 0.
        /// </summary>
        public static int LoadCachedActivations(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId)) return 0;
            try
            {
                var path = GetCountFilePath(productId);
                // A missing file, unparseable text or a value of 0 or less all end up returning 0.
                if (File.Exists(path) && int.TryParse(File.ReadAllText(path), out var n) && n > 0)
                    return n;
            }
            catch { }
            return 0;
        }

        public static bool HasStoredToken(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId)) return false;
            // Checks only that the file exists, so it can return true while LoadToken returns null
            // for a file that does not decrypt.
            return File.Exists(GetTokenFilePath(productId));
        }

        // ── Helpers ──────────────────────────────────────────────────────────────

        private static string GetCountFilePath(string productId)
        {
            var localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localApp, StorageFolderName, SanitizeProductId(productId), CachedCountFileName);
        }

        private static string GetTokenFilePath(string productId)
        {
            var localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localApp, StorageFolderName, SanitizeProductId(productId), TokenFileName);
        }

        /// <summary>Энтропия привязана к productId — токен одного продукта не дешифруется для другого.</summary>
        private static byte[] GetEntropy(string productId)
        {
            // SHA-256 of the prefixed product id gives 32 bytes, passed to DPAPI as its optional
            // entropy.
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes("lormetra-licensing-entropy:" + productId));
            }
        }

        /// <summary>
        /// Replaces each character invalid in a file name with '_', so "pro:x" becomes "pro_x" on
        /// Windows and the id can serve as a folder name.
        /// </summary>
        private static string SanitizeProductId(string productId)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            var sb = new System.Text.StringBuilder(productId.Length);
            foreach (char c in productId)
            {
                sb.Append(Array.IndexOf(invalidChars, c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }
    }
}
