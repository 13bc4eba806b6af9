/*
 * Builds default instances of the scanner, state store, PID session store and downloader, and
 * builds an evaluator around whatever store the caller passes in. It also derives install
 * directories from the environment. The download-root and manifest-URL hooks return null, so
 * callers get no extra roots and no resolver from here.
 */
using System;
using System.Collections.Generic;
using Lormetra.UpdateManager.Core;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Infrastructure
{
    internal static class RuntimeEnvironmentOverrides
    {
        public static PluginInstallationScanner CreateScanner() => new PluginInstallationScanner();

        public static UpdateStateStore CreateStateStore() => new UpdateStateStore(null);

        public static RevitPidSessionStore CreatePidSessionStore() => new RevitPidSessionStore();

        public static BatchUpdateEvaluator CreateEvaluator(UpdateStateStore store)
            => new BatchUpdateEvaluator(store);

        public static PackageDownloader CreateDownloader() => new PackageDownloader();

        public static IReadOnlyList<string> GetTrustedInstallDirectories()
        {
            var roots = new List<string>();
            foreach (var pf in new[]
                     {
                         Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                         Environment.GetEnvironmentVariable("ProgramW6432"),
                     })
            {
                // Skips blank or unset values, such as a missing ProgramW6432 variable. Duplicates
                // are not removed, so both sources can add the same path.
                if (!string.IsNullOrWhiteSpace(pf))
                {
                    // Each root gets two subfolders appended, e.g. C:\Program Files becomes
                    // C:\Program Files\Lormetra\Updater.
                    roots.Add(System.IO.Path.Combine(pf, "Lormetra", "Updater"));
                }
            }

            return roots;
        }

        public static IReadOnlyList<string> GetExtraAllowedDownloadRoots() => null;

        public static Func<LormetraProduct, Uri> CreateManifestUrlResolver() => null;
    }
}
