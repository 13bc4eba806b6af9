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

        public static string CachedString781() => Read(nameof(CachedString781));
        public static string CachedText000() => Read(nameof(CachedText000));
        public static string CachedText016() => Read(nameof(CachedText016));
        public static string CachedText023() => Read(nameof(CachedText023));
    }
}
