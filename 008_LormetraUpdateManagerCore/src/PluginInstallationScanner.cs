/*
 * Finds which catalog products are installed and at what lowest version, by reading only the
 * filesystem. Scan first walks the four-digit year folders under the add-in root, reading each
 * product's manifest, resolving its Assembly path inside that folder and reading the DLL's
 * version. Each resolved DLL becomes a slot, unless a *.appstore file sits beside it, in which
 * case the product is only marked as app-store managed. A second pass marks products that have a
 * PackageContents.xml bundle. Scan then merges the two: any product with a slot is reported as
 * DLL-installed with its minimum version, and the remaining marked products are reported as
 * app-store managed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Detects which Lormetra plugins are installed (Revit MSI/NSIS via the ProgramData .addin
    /// manifests + companion DLLs, app-store via ApplicationPlugins bundles) with a normalized
    /// minimum version and app-store/DLL(MSI) origin. Pure filesystem; no fetch.
    /// </summary>
    public sealed class PluginInstallationScanner
    {
        /// <summary>
        /// Holds the year-folder manifests. When it is null, blank or missing, the add-in pass
        /// yields nothing.
        /// </summary>
        private readonly string _programDataAddinsRoot;
        private readonly string _applicationPluginsRoot;
        /// <summary>
        /// Turns a DLL path into a version string or null. When the injected delegate is null,
        /// ReadFileVersion is used instead.
        /// </summary>
        private readonly Func<string, string> _readAssemblyVersion;

        public PluginInstallationScanner() : this(DefaultAddinsRoot(), DefaultAppPluginsRoot(), ReadFileVersion)
        {
        }

        /// <summary>
        /// Lets the roots and the version reader be supplied, so scans can run against other
        /// folders.
        /// </summary>
        internal PluginInstallationScanner(string programDataAddinsRoot, string applicationPluginsRoot,
            Func<string, string> readAssemblyVersion = null)
        {
            _programDataAddinsRoot = programDataAddinsRoot;
            _applicationPluginsRoot = applicationPluginsRoot;
            _readAssemblyVersion = readAssemblyVersion ?? ReadFileVersion;
        }

        public IReadOnlyList<InstalledPluginInfo> Scan()
        {
            // Maps PluginName to its DLL slots, case-insensitively. Slots whose DLL folder has a
            // *.appstore marker never land here.
            var msiSlotsByProduct = new Dictionary<string, List<InstalledRevitSlot>>(StringComparer.OrdinalIgnoreCase);
            var appStorePlugins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            ScanProgramDataAddins(msiSlotsByProduct, appStorePlugins);
            ScanAppStoreBundles(appStorePlugins);

            var result = new List<InstalledPluginInfo>();
            foreach (var product in LormetraProductCatalog.DefaultProducts)
            {
                msiSlotsByProduct.TryGetValue(product.PluginName, out var slots);
                var hasMsi = slots != null && slots.Count > 0;
                // DLL slots take precedence over app-store marks. For example, slots in 2023 and
                // 2024 plus an existing bundle still give hasMsi true and hasAppStore false.
                var hasAppStore = appStorePlugins.Contains(product.PluginName) && !hasMsi;

                if (!hasMsi && !hasAppStore)
                {
                    continue;
                }

                if (hasAppStore)
                {
                    // App-store entries carry no slots and a null version.
                    result.Add(new InstalledPluginInfo(product, Array.Empty<InstalledRevitSlot>(), null, isManagedByAppStore: true));
                }
                else
                {
                    // Non-empty slots are guaranteed here, because hasMsi was true.
                    var min = FindMinimumVersion(slots);
                    result.Add(new InstalledPluginInfo(product, slots, min, isManagedByAppStore: false));
                }
            }

            return result;
        }

        private void ScanProgramDataAddins(Dictionary<string, List<InstalledRevitSlot>> msiSlotsByProduct, HashSet<string> appStorePlugins)
        {
            if (string.IsNullOrWhiteSpace(_programDataAddinsRoot) || !Directory.Exists(_programDataAddinsRoot))
            {
                return;
            }

            IEnumerable<string> yearDirs;
            try
            {
                // Ordinal ordering of four-digit names equals numeric order, so each product's
                // slots are appended in ascending year order.
                yearDirs = Directory.GetDirectories(_programDataAddinsRoot).OrderBy(d => Path.GetFileName(d), StringComparer.Ordinal);
            }
            catch (Exception ex) when (IsIoOrSecurity(ex))
            {
                return;
            }

            foreach (var yearDir in yearDirs)
            {
                var year = Path.GetFileName(yearDir);
                // Only exact four-digit names qualify: "2024" passes, while "2024a" and "Temp" are
                // skipped.
                if (!IsRevitYearFolderName(year))
                {
                    continue;
                }

                foreach (var product in LormetraProductCatalog.DefaultProducts)
                {
                    var manifestPath = Path.Combine(yearDir, product.AddinFileName);
                    if (!File.Exists(manifestPath))
                    {
                        continue;
                    }

                    // Returns null when the manifest is unreadable, the Assembly path escapes
                    // yearDir, the DLL is absent or its version won't parse; such manifests are
                    // skipped silently.
                    var slot = TryReadSlot(year, yearDir, manifestPath);
                    if (slot == null)
                    {
                        continue;
                    }

                    if (slot.IsAppStore)
                    {
                        // The product is marked without a slot, so it counts as app-store unless
                        // another year yields a DLL slot.
                        appStorePlugins.Add(product.PluginName);
                        continue;
                    }

                    if (!msiSlotsByProduct.TryGetValue(product.PluginName, out var list))
                    {
                        list = new List<InstalledRevitSlot>();
                        msiSlotsByProduct[product.PluginName] = list;
                    }

                    list.Add(slot);
                }
            }
        }

        /// <summary>
        /// Marks a product whenever &lt;PluginName&gt;.bundle\PackageContents.xml exists, without
        /// reading the file.
        /// </summary>
        private void ScanAppStoreBundles(HashSet<string> appStorePlugins)
        {
            if (string.IsNullOrWhiteSpace(_applicationPluginsRoot) || !Directory.Exists(_applicationPluginsRoot))
            {
                return;
            }

            foreach (var product in LormetraProductCatalog.DefaultProducts)
            {
                var contents = Path.Combine(_applicationPluginsRoot, product.PluginName + ".bundle", "PackageContents.xml");
                if (File.Exists(contents))
                {
                    appStorePlugins.Add(product.PluginName);
                }
            }
        }

        /// <summary>
        /// Chains the manifest read, path containment, marker probe and version read, returning
        /// null as soon as any step fails.
        /// </summary>
        private InstalledRevitSlot TryReadSlot(string year, string yearDir, string addinPath)
        {
            var assemblyElement = TryReadAssemblyElement(addinPath);
            if (assemblyElement == null)
            {
                return null;
            }

            var candidate = ResolveSafePathInside(yearDir, assemblyElement);
            if (candidate == null || !File.Exists(candidate))
            {
                return null;
            }

            var dir = Path.GetDirectoryName(candidate);
            // The marker is looked up only in the DLL's own folder, not in its subfolders.
            var isAppStore = !string.IsNullOrEmpty(dir) && HasAppStoreMarker(dir);
            // The version is normalized through a SemVer round trip, so the stored string is the
            // parsed value's ToString form.
            var version = TryNormalizeVersion(_readAssemblyVersion(candidate));
            if (version == null)
            {
                return null;
            }

            return new InstalledRevitSlot(year, addinPath, candidate, version, isAppStore);
        }

        private static string TryReadAssemblyElement(string addinPath)
        {
            try
            {
                // DTDs are prohibited and no resolver is set, so manifests cannot pull in external
                // entities.
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                };
                using (var stream = File.OpenRead(addinPath))
                using (var reader = XmlReader.Create(stream, settings))
                {
                    var doc = XDocument.Load(reader);
                    // Reads the first AddIn child of the root and that element's first Assembly
                    // child; whitespace-only text counts as absent.
                    var value = doc.Root?.Element("AddIn")?.Element("Assembly")?.Value;
                    return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
                }
            }
            catch (Exception ex) when (ex is XmlException || IsIoOrSecurity(ex))
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the full path of candidate when it lies strictly below rootDir, and null
        /// otherwise or when the path is malformed.
        /// </summary>
        private static string ResolveSafePathInside(string rootDir, string candidate)
        {
            try
            {
                var root = Path.GetFullPath(rootDir);
                // Compare against a separator-terminated root so that a sibling directory whose
                // name merely starts with the root's name (e.g. "<root>_evil") is not misread as
                // a child of <root>. GetFullPath also normalizes candidate ".." segments.
                var rootWithSep = root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                    ? root
                    : root + Path.DirectorySeparatorChar;
                // A rooted candidate is used as is, so an absolute Assembly path outside the year
                // folder is rejected by the prefix test.
                var full = Path.GetFullPath(Path.IsPathRooted(candidate) ? candidate : Path.Combine(root, candidate));
                // Case-insensitive matching follows Windows path semantics, so "C:\ProgramData"
                // and "c:\programdata" both match.
                return full.StartsWith(rootWithSep, StringComparison.OrdinalIgnoreCase) ? full : null;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is SecurityException)
            {
                return null;
            }
        }

        private static bool HasAppStoreMarker(string directory)
        {
            try
            {
                // Any single *.appstore file is enough, and an unreadable folder counts as
                // unmarked.
                return Directory.EnumerateFiles(directory, "*.appstore", SearchOption.TopDirectoryOnly).Any();
            }
            catch (Exception ex) when (IsIoOrSecurity(ex))
            {
                return false;
            }
        }

        private static string TryNormalizeVersion(string raw)
        {
            if (!SemVer.TryParse(raw, out var parsed))
            {
                return null;
            }

            return parsed.ToString();
        }

        /// <summary>
        /// Versions that fail to parse are ignored. With slots 1.4.0 and 1.2.3, SemVer's &lt; keeps
        /// 1.2.3; if nothing parses, the result is null.
        /// </summary>
        private static string FindMinimumVersion(List<InstalledRevitSlot> slots)
        {
            SemVer? min = null;
            foreach (var slot in slots)
            {
                if (SemVer.TryParse(slot.InstalledVersion, out var v) && (min == null || v < min))
                {
                    min = v;
                }
            }

            return min?.ToString();
        }

        private static bool IsRevitYearFolderName(string name)
        {
            // Only ASCII digits are accepted, checked character by character.
            return name != null && name.Length == 4 && name.All(ch => ch >= '0' && ch <= '9');
        }

        /// <summary>
        /// ProductVersion is preferred and FileVersion is the fallback; a file where neither parses
        /// yields null.
        /// </summary>
        private static string ReadFileVersion(string assemblyPath)
        {
            try
            {
                var info = FileVersionInfo.GetVersionInfo(assemblyPath);
                if (SemVer.TryParse(info.ProductVersion, out var product))
                {
                    return product.ToString();
                }

                if (SemVer.TryParse(info.FileVersion, out var file))
                {
                    return file.ToString();
                }

                return null;
            }
            catch (Exception ex) when (IsIoOrSecurity(ex) || ex is FileNotFoundException)
            {
                return null;
            }
        }

        private static string DefaultAddinsRoot()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Autodesk",
                "Revit",
                "Addins");
        }

        private static string DefaultAppPluginsRoot()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Autodesk",
                "ApplicationPlugins");
        }

        /// <summary>
        /// Groups the I/O, access and security exceptions, so callers treat these failures as "not
        /// found".
        /// </summary>
        private static bool IsIoOrSecurity(Exception ex)
        {
            return ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException;
        }
    }
}
