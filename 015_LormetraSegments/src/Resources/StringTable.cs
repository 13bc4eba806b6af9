#nullable disable
namespace Resources {
    using System.Runtime.InteropServices;


    /// <summary>
    /// The add-in's hidden texts, declared in the pattern of 003's Localization.StringTable. The
    /// encoded table they are read from, its bytes and each text's offset and length, is not held
    /// in this repository, so nothing assigns EncodedBytes, Offsets, Lengths or Cache, and every
    /// accessor throws NullReferenceException where it is reached. Each accessor reads the slot of
    /// its own name in the table's index (Slots).
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    internal partial class StringTable {

        /// <summary>Every text back to back as UTF-8, as in the encoded table.</summary>
        internal static byte[] EncodedBytes;

        /// <summary>Byte offset and byte length of each text in EncodedBytes, by slot; they come with the encoded table.</summary>
        internal static int[] Offsets;

        internal static int[] Lengths;

        /// <summary>Slot of each accessor, by its name; it comes with the encoded table.</summary>
        internal static System.Collections.Generic.Dictionary<string, int> Slots;

        /// <summary>One entry per slot; a null entry means not decoded yet.</summary>
        internal static string[] Cache;

        private static string Read(string name) {
            int index = Slots[name];
            return Cache[index] ??= System.Text.Encoding.UTF8.GetString(EncodedBytes, Offsets[index], Lengths[index]);
        }

        public static string CachedParamName() => Read(nameof(CachedParamName));
        public static string CachedString776() => Read(nameof(CachedString776));
        public static string CachedString781() => Read(nameof(CachedString781));
        public static string CachedString797() => Read(nameof(CachedString797));
        public static string CachedText000() => Read(nameof(CachedText000));
        public static string CachedText016() => Read(nameof(CachedText016));
        public static string CachedText023() => Read(nameof(CachedText023));
        public static string CachedText024() => Read(nameof(CachedText024));
        public static string CachedText043() => Read(nameof(CachedText043));
        public static string CachedText044() => Read(nameof(CachedText044));
        public static string CachedText045() => Read(nameof(CachedText045));
        public static string CachedText115() => Read(nameof(CachedText115));
        public static string CachedText157() => Read(nameof(CachedText157));
        public static string CachedText193() => Read(nameof(CachedText193));
        public static string CachedText207() => Read(nameof(CachedText207));
        public static string CachedText227() => Read(nameof(CachedText227));
        public static string CachedText228() => Read(nameof(CachedText228));
        public static string CachedText229() => Read(nameof(CachedText229));
        public static string CachedText232() => Read(nameof(CachedText232));
        public static string CachedText233() => Read(nameof(CachedText233));
        public static string CachedText234() => Read(nameof(CachedText234));
        public static string CachedText235() => Read(nameof(CachedText235));
        public static string CachedText236() => Read(nameof(CachedText236));
        public static string CachedText237() => Read(nameof(CachedText237));
        public static string CachedText238() => Read(nameof(CachedText238));
        public static string CachedText239() => Read(nameof(CachedText239));
        public static string CachedText240() => Read(nameof(CachedText240));
        public static string CachedText271() => Read(nameof(CachedText271));
        public static string CachedText272() => Read(nameof(CachedText272));
        public static string CachedText273() => Read(nameof(CachedText273));
        public static string CachedText274() => Read(nameof(CachedText274));
        public static string CachedText275() => Read(nameof(CachedText275));
        public static string CachedText276() => Read(nameof(CachedText276));
        public static string CachedText277() => Read(nameof(CachedText277));
        public static string CachedText312() => Read(nameof(CachedText312));
        public static string CachedText322() => Read(nameof(CachedText322));
        public static string CachedText323() => Read(nameof(CachedText323));
        public static string CachedText324() => Read(nameof(CachedText324));
        public static string CachedText325() => Read(nameof(CachedText325));
        public static string CachedText326() => Read(nameof(CachedText326));
    }
}
