using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Security.Principal;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Защищённая рабочая область повышенной установки: папка Updater внутри каталога данных
    /// с подпапками runs (run-папки отдельных попыток) и logs (логи установки).
    /// Здесь только создание/проверка защищённых путей.
    /// </summary>
    public sealed class ElevatedWorkspace
    {
        private ElevatedWorkspace(string root)
        {
            Root = root;
            RunsRoot = Path.Combine(root, "runs");
            LogsDirectory = Path.Combine(root, "logs");
        }

        /// <summary>Корень рабочей области: папка Updater внутри каталога данных.</summary>
        public string Root { get; }

        /// <summary>Родительская папка run-папок одной повышенной попытки установки.</summary>
        public string RunsRoot { get; }

        /// <summary>Куда пишутся логи пакетной обычной и повышенной установки (readers: BUILTIN\Users).</summary>
        public string LogsDirectory { get; }

        /// <summary>Базовый ProgramData\Lormetra, без трогания дочерних папок.</summary>
        public static string DefaultLormetraDataDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lormetra");
        }

        /// <summary>
        /// Создаёт/проверяет рабочую область Updater → runs, logs: каталог данных должен принадлежать доверенной
        /// учётной записи, а все три папки — быть защищены от изменения обычными пользователями.
        /// </summary>
        public static bool TryPrepare(string lormetraDataDirectory, IReadOnlyList<SecurityIdentifier> trusted, [NotNullWhen(true)] out ElevatedWorkspace workspace, out string reason)
        {
            workspace = null;
            reason = string.Empty;

            try
            {
                // The data directory is created if missing, then its owner is checked. A folder
                // pre-created by an untrusted account fails here instead of being reused.
                if (!Directory.Exists(lormetraDataDirectory))
                {
                    Directory.CreateDirectory(lormetraDataDirectory);
                }

                if (!ProtectedDirectory.IsOwnedByTrusted(lormetraDataDirectory, trusted))
                {
                    reason = "The Lormetra data folder is not owned by a trusted account.";
                    return false;
                }

                var candidate = new ElevatedWorkspace(Path.Combine(lormetraDataDirectory, "Updater"));
                // The order matters: the root is secured before its children. Only logs adds the
                // Users group as readers.
                if (!EnsureLocked(candidate.Root, trusted, null)
                    || !EnsureLocked(candidate.RunsRoot, trusted, null)
                    || !EnsureLocked(candidate.LogsDirectory, trusted, new[] { ProtectedDirectory.UsersGroup }))
                {
                    // An existing folder with the wrong ACL is reported, not repaired.
                    // EnsureLocked only creates folders that are missing.
                    reason = "A working folder exists but is not protected against modification by regular users.";
                    return false;
                }

                workspace = candidate;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException)
            {
                reason = ex.Message;
                return false;
            }
        }

        private static bool EnsureLocked(string path, IReadOnlyList<SecurityIdentifier> trusted, IReadOnlyList<SecurityIdentifier> readers)
        {
            if (!Directory.Exists(path))
            {
                ProtectedDirectory.Create(path, trusted, readers);
            }

            return ProtectedDirectory.IsLockedDown(path, trusted, readers);
        }
    }
}
