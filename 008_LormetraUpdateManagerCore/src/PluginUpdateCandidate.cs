/*
 * Holds immutable, constructor-set data describing which host-year slots a plugin is installed in
 * and which update to offer for it. Slots are grouped per product into InstalledPluginInfo, which
 * also derives the list of years from them; PluginUpdateCandidate pairs a product with an update
 * notice and the years to install into.
 */
using System.Collections.Generic;
using System.Linq;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>One installed Revit slot (Revit year folder) for a plugin.</summary>
    public sealed class InstalledRevitSlot
    {
        /// <summary>
        /// Arguments aren't validated, so null or empty strings are kept as given.
        /// </summary>
        public InstalledRevitSlot(string revitYear, string addinFilePath, string assemblyPath, string installedVersion, bool isAppStore)
        {
            RevitYear = revitYear;
            AddinFilePath = addinFilePath;
            AssemblyPath = assemblyPath;
            InstalledVersion = installedVersion;
            IsAppStore = isAppStore;
        }

        public string RevitYear { get; }
        public string AddinFilePath { get; }
        public string AssemblyPath { get; }
        public string InstalledVersion { get; }
        public bool IsAppStore { get; }
    }

    /// <summary>Aggregated installed view for one plugin across slots.</summary>
    public sealed class InstalledPluginInfo
    {
        public InstalledPluginInfo(
            LormetraProduct product,
            IReadOnlyList<InstalledRevitSlot> slots,
            string minimumInstalledVersion,
            bool isManagedByAppStore)
        {
            Product = product;
            Slots = slots;
            // Years are copied into a new array in slot order at construction, duplicates
            // included; a null slots list throws ArgumentNullException here, and later changes to
            // a mutable list passed as slots show in Slots but not in this array.
            InstalledRevitYears = slots.Select(s => s.RevitYear).ToArray();
            MinimumInstalledVersion = minimumInstalledVersion;
            IsManagedByAppStore = isManagedByAppStore;
        }

        public LormetraProduct Product { get; }
        public IReadOnlyList<InstalledRevitSlot> Slots { get; }
        public IReadOnlyList<string> InstalledRevitYears { get; }
        /// <summary>
        /// Taken as passed, not derived here from the slots' installed versions.
        /// </summary>
        public string MinimumInstalledVersion { get; }
        public bool IsManagedByAppStore { get; }
    }

    /// <summary>One plugin with a newer release to offer, and the host years the install targets.</summary>
    public sealed class PluginUpdateCandidate
    {
        public PluginUpdateCandidate(LormetraProduct product, InstalledPluginInfo installed, UpdateNotice notice, IReadOnlyList<string> targetRevitYears)
        {
            Product = product;
            Notice = notice;
            TargetRevitYears = targetRevitYears;
        }

        public LormetraProduct Product { get; }
        public UpdateNotice Notice { get; }
        /// <summary>
        /// Kept as given, with no check against the product's installed years.
        /// </summary>
        public IReadOnlyList<string> TargetRevitYears { get; }
    }
}
