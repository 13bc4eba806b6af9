using System;

namespace Lormetra.Mcp.Tools
{
    /// <summary>The fixed 24-byte prefix of a PNG and the pixel size it holds.</summary>
    internal static class PngHeader
    {
        public const int HeaderLength = 24;

        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Reads the pixel size of a PNG without decoding it.</summary>
        public static bool TryReadSize(byte[] header, out int width, out int height)
        {
            width = 0;
            height = 0;

            // Each index read below, up to offset 23, needs all 24 bytes.
            if (header == null || header.Length < HeaderLength) return false;

            for (var i = 0; i < Signature.Length; i++)
                if (header[i] != Signature[i]) return false;

            // Chunk order is fixed: the signature is followed by IHDR, whose data opens with a
            // big-endian width and height. Nothing else is worth verifying for a size.
            if (header[12] != (byte)'I' || header[13] != (byte)'H' || header[14] != (byte)'D' || header[15] != (byte)'R')
                return false;

            var w = ReadBigEndian(header, 16);
            var h = ReadBigEndian(header, 20);

            // Zero dimensions or ones an Int32 cannot hold: reject the read itself.
            if (w == 0 || h == 0 || w > int.MaxValue || h > int.MaxValue) return false;

            width = (int)w;
            height = (int)h;
            return true;
        }

        // Unsigned on purpose: a size above Int32.MaxValue would read as negative under an Int32.
        private static uint ReadBigEndian(byte[] bytes, int offset)
            => ((uint)bytes[offset] << 24) | ((uint)bytes[offset + 1] << 16)
             | ((uint)bytes[offset + 2] << 8) | bytes[offset + 3];
    }
}
