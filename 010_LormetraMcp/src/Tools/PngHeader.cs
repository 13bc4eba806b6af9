namespace Lormetra.Mcp.Tools;

/// <summary>
/// Reads the dimensions out of the first bytes of a PNG file, without decoding the image.
/// Every PNG starts with a fixed 8 byte signature, followed by the IHDR chunk: 4 bytes of
/// length (13, for IHDR), 4 bytes of chunk type, then width and height, each as a 32 bit
/// big-endian integer. That puts the dimensions entirely inside the first 24 bytes.
/// </summary>
internal static class PngHeader
{
    /// <summary>Number of bytes the reader needs in hand at most to decide either way.</summary>
    public const int HeaderLength = 24;

    private static readonly byte[] Signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];

    /// <summary>
    /// True when <paramref name="header" /> starts with a PNG signature and an IHDR chunk,
    /// whatever comes after. False for a short buffer, a different format, or corrupt values.
    /// </summary>
    public static bool TryReadSize(byte[]? header, out int width, out int height)
    {
        width = 0;
        height = 0;

        // Every read below, up to offset 23, assumes at least HeaderLength bytes are present.
        if (header is null || header.Length < HeaderLength)
        {
            return false;
        }

        for (int i = 0; i < Signature.Length; i++)
        {
            if (header[i] != Signature[i])
            {
                return false;
            }
        }

        // Bytes 8 to 11 hold the chunk length and are not checked; only the chunk type is.
        if (header[12] != (byte)'I' || header[13] != (byte)'H' || header[14] != (byte)'D' || header[15] != (byte)'R')
        {
            return false;
        }

        uint w = ReadBigEndian(header, 16);
        uint h = ReadBigEndian(header, 20);
        // Zero is not a valid PNG dimension; values above int.MaxValue would turn negative when
        // cast.
        if (w == 0 || h == 0 || w > int.MaxValue || h > int.MaxValue)
        {
            return false;
        }

        width = (int)w;
        height = (int)h;
        return true;
    }

    /// <summary>
    /// Most significant byte first: bytes 00 00 01 00 read as 256.
    /// </summary>
    private static uint ReadBigEndian(byte[] bytes, int offset) =>
        ((uint)bytes[offset] << 24) | ((uint)bytes[offset + 1] << 16) | ((uint)bytes[offset + 2] << 8) | bytes[offset + 3];
}
