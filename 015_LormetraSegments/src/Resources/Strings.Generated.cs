/*
 * Keeps eight UTF-8 strings packed end to end in one byte array, restores those bytes once in the
 * static constructor, and decodes each string into a cache slot on first request.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Lormetra.Segments.Resources
{
    /// <summary>
    /// The class has only static fields, so this layout attribute shapes no instance data.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class EncodedStrings
    {
        internal static byte[] Data;
        /// <summary>
        /// One slot per accessor. A null slot means that string has not been decoded yet; once
        /// Decode stores it, later calls return the cached instance.
        /// </summary>
        internal static string[] Cache;
        /// <summary>
        /// Reads length bytes from offset in Data. This relies on the static constructor having
        /// already restored the array.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            string value = Encoding.UTF8.GetString(Data, offset, length);
            Cache[index] = value;
            return value;
        }
        /// <summary>
        /// The ranges are contiguous: each offset is the previous offset plus its length (0+4 gives
        /// 4, 4+79 gives 83), and the last ends at 229+21 = 250, the array's length.
        /// </summary>
        public static string String0() => Cache[0] ?? Decode(0, 0, 4);
        public static string String1() => Cache[1] ?? Decode(1, 4, 79);
        public static string String2() => Cache[2] ?? Decode(2, 83, 17);
        public static string String3() => Cache[3] ?? Decode(3, 100, 26);
        public static string String4() => Cache[4] ?? Decode(4, 126, 23);
        public static string String5() => Cache[5] ?? Decode(5, 149, 57);
        public static string String6() => Cache[6] ?? Decode(6, 206, 23);
        public static string String7() => Cache[7] ?? Decode(7, 229, 21);

        static EncodedStrings()
        {
            Cache = new string[8];
            Data = new byte[]
            {
               72, 43, 10, 137, 222, 206, 207, 198, 152, 140, 143, 192, 214, 215, 200, 204, 217, 218, 204, 208,
               209, 209, 134, 145, 158, 159, 159, 250, 215, 197, 219, 155, 217, 238, 239, 228, 235, 225, 248, 254,
               185, 224, 239, 236, 246, 232, 234, 224, 244, 239, 183, 203, 251, 236, 243, 232, 224, 240, 245, 226,
               185, 222, 247, 250, 132, 152, 199, 187, 135, 141, 142, 130, 140, 170, 131, 142, 136, 212, 214, 203,
               138, 149, 159, 189, 155, 140, 149, 154, 156, 167, 159, 154, 147, 153, 135, 219, 178, 170, 165, 165,
               135, 161, 188, 184, 182, 128, 175, 175, 178, 181, 171, 169, 136, 190, 171, 182, 171, 173, 191, 184,
               161, 253, 168, 176, 187, 187, 156, 160, 72, 105, 93, 93, 90, 64, 66, 127, 71, 80, 79, 84, 84, 68,
               65, 86, 20, 67, 89, 84, 82, 79, 93, 94, 89, 9, 31, 30, 87, 71, 68, 89, 99, 104, 105, 125, 103, 96,
               98, 55, 46, 47, 44, 46, 77, 102, 118, 106, 52, 72, 125, 126, 115, 122, 114, 105, 97, 40, 115, 126,
               123, 103, 123, 123, 15, 5, 28, 70, 59, 38, 67, 62, 22, 26, 12, 4, 21, 72, 44, 16, 24, 40, 29, 26,
               17, 17, 24, 28, 0, 10, 50, 4, 2, 3, 27, 27, 25, 63, 49, 37, 43, 7, 57, 47, 18, 49, 41, 44, 39, 53,
               61, 7, 47, 47, 44, 54, 48, 12, 40, 36, 62, 54
            };
            // Each byte is XORed with its index and 170. This runs once, after Cache is allocated
            // and before any accessor can read Data.
            for (int i = 0; i < Data.Length; i++) Data[i] = (byte)(Data[i] ^ i ^ 170);
        }
    }
}
