using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Principal;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Подготовка самоэлевации пакетной установки («LormetraUpdate.exe копируется в защищённую временную папку»).
    /// Решает, откуда запущен повышенный процесс, создаёт защищённую run-папку с копией исполняемых файлов
    /// и убирает устаревшие run-папки.
    /// </summary>
    public static class ElevatedBatchBootstrapper
    {
        /// <summary>Префикс run-папки; имя должно быть трактуемо как ValidRunFolder без обращения к ФС.</summary>
        public const string RunFolderPrefix = "run-";

        /// <summary>Повышен ли текущий процесс (членство в группе администраторов).</summary>
        public static bool IsProcessElevated()
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Что делать процессу при --install-batch:
        /// — повышен и находится в установленной Lormetra-папке → скопировать себя в run-папку;
        /// — повышен и уже в run-папке → выполнять пакет без повторного копирования;
        /// — повышен, но запущен откуда-либо ещё — отказ: повышенный процесс не исполняется с ненадёжного места;
        /// — не повышен → копирование не нужно.
        /// </summary>
        public static ElevatedLaunchDecision Decide(string baseDirectory, bool isElevated, IReadOnlyList<string> installDirectories, string runsRoot)
        {
            // A process that is not elevated needs no protected copy, whatever its location.
            if (!isElevated) return ElevatedLaunchDecision.NotElevated;
            if (string.IsNullOrWhiteSpace(baseDirectory)) return ElevatedLaunchDecision.UntrustedLocation;

            // Paths are compared after full-path normalisation and trailing-separator removal,
            // case-insensitively. For example, "C:\X\" equals "c:\x".
            string normalized = Normalize(baseDirectory);
            // Install directories are checked before the runs folder, so a run folder that is also
            // listed as an install directory is copied again.
            foreach (string installDir in installDirectories)
            {
                if (!string.IsNullOrWhiteSpace(installDir) && string.Equals(normalized, Normalize(installDir), StringComparison.OrdinalIgnoreCase))
                {
                    return ElevatedLaunchDecision.RelaunchFromProtectedCopy;
                }
            }

            if (IsDirectRunFolder(normalized, runsRoot))
            {
                return ElevatedLaunchDecision.RunHere;
            }

            return ElevatedLaunchDecision.UntrustedLocation;
        }

        /// <summary>True, если директория — прямой потомок runs с именем run-&lt;noempty&gt; (зеркально ValidRunFolder).</summary>
        public static bool IsDirectRunFolder(string directory, string runsRoot)
        {
            if (string.IsNullOrWhiteSpace(directory) || string.IsNullOrWhiteSpace(runsRoot)) return false;
            string normalized = Normalize(directory);
            string parent = Path.GetDirectoryName(normalized);
            string name = Path.GetFileName(normalized);
            // The name must have at least one character after "run-". A bare "run-" folder is
            // rejected.
            return !string.IsNullOrEmpty(parent)
                && string.Equals(Normalize(parent), Normalize(runsRoot), StringComparison.OrdinalIgnoreCase)
                && name.StartsWith(RunFolderPrefix, StringComparison.OrdinalIgnoreCase)
                && name.Length > RunFolderPrefix.Length;
        }

        /// <summary>
        /// Создаёт свежую защищённую run-папку и копирует в неё только файлы .exe/.dll/.config/.json
        /// верхнего уровня, без подкаталогов; существующие файлы не перезаписываются.
        /// </summary>
        public static string PrepareProtectedRunDirectory(string sourceDirectory, string runsRoot, IReadOnlyList<SecurityIdentifier> trusted = null)
        {
            if (string.IsNullOrWhiteSpace(sourceDirectory) || !Directory.Exists(sourceDirectory))
            {
                throw new DirectoryNotFoundException("Source directory not found: '" + sourceDirectory + "'.");
            }

            // The random hex GUID gives each attempt a new folder, so overwrite:false should never
            // collide.
            string runDir = Path.Combine(runsRoot, RunFolderPrefix + Guid.NewGuid().ToString("N"));
            // The folder is protected before any file is copied into it, so copied binaries are
            // never in an open folder.
            ProtectedDirectory.Create(runDir, trusted, null);

            // Top level only: subfolders such as satellite assemblies are not carried over.
            foreach (string source in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.TopDirectoryOnly))
            {
                string extension = Path.GetExtension(source);
                if (!string.Equals(extension, ".exe", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(extension, ".config", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(extension, ".json", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string destination = Path.Combine(runDir, Path.GetFileName(source));
                File.Copy(source, destination, overwrite: false);
            }

            return runDir;
        }

        /// <summary>
        /// Убирает осиротевшие run-папки, кроме только что созданной. Ошибки фильтруются и не влияют на запуск.
        /// </summary>
        public static void CleanupStaleRuns(string runsRoot, DateTime cutoffUtc, string keepDirectory)
        {
            // Cleanup is best-effort. Enumeration and deletion errors are swallowed so they never
            // block the launch.
            try
            {
                if (!Directory.Exists(runsRoot)) return;

                string keep = string.IsNullOrWhiteSpace(keepDirectory) ? null : Normalize(keepDirectory);
                foreach (string candidate in Directory.EnumerateDirectories(runsRoot, RunFolderPrefix + "*"))
                {
                    if (keep != null && string.Equals(Normalize(candidate), keep, StringComparison.OrdinalIgnoreCase)) continue;
                    // Folders written at or after the cutoff are kept, since they may belong to a
                    // run still in progress.
                    if (Directory.GetLastWriteTimeUtc(candidate) >= cutoffUtc) continue;

                    try
                    {
                        Directory.Delete(candidate, recursive: true);
                    }
                    catch (IOException) { /* занятая/чужая папка — оставляем */ }
                    catch (UnauthorizedAccessException) { /* то же */ }
                    catch (SecurityException) { /* то же */ }
                }
            }
            catch (IOException) { /* ошибка перечисления не критична */ }
            catch (UnauthorizedAccessException) { /* то же */ }
            catch (SecurityException) { /* то же */ }
        }

        private static string Normalize(string path)
        {
            // GetFullPath can throw on malformed input. Callers other than cleanup let that
            // propagate.
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
