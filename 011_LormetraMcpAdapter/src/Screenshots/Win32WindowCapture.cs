/*
 * Captures one window as a PNG image in memory. CaptureAsync runs Capture on a thread-pool thread.
 * Capture has the window drawn into an offscreen GDI bitmap and copies its pixels out as top-down
 * BGRA. It then crops them to the frame rectangle the ScreenWindow carries, shrinks them to the
 * width asked for by picking nearest pixels, and writes RGBA rows. Png wraps those rows in IHDR,
 * IDAT and IEND chunks, each closed by a checksum that Chunk and Crc compute.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>
/// Draws a window offscreen with PrintWindow (so windows in front of it do not matter), cuts it to
/// the frame DWM shows, scales it to the width asked for and encodes it as PNG. Windows only
/// (user32, gdi32); elsewhere the capture fails with the platform's DllNotFoundException.
/// </summary>
internal sealed class Win32WindowCapture : IWindowCapture
{
    /// <summary>
    /// The token only keeps the work from starting; once Capture runs, it finishes or throws
    /// regardless.
    /// </summary>
    public Task<CapturedImage> CaptureAsync(ScreenWindow window, int? maxWidth, CancellationToken cancellationToken) =>
        Task.Run(() => Capture(window, maxWidth), cancellationToken);

    private static CapturedImage Capture(ScreenWindow window, int? maxWidth)
    {
        if (window.IsMinimized) throw new ScreenshotException($"The window '{window.Title}' is minimized. Ask the user to restore it.");
        var handle = new IntPtr(window.Handle);
        Win32Windows.GetWindowRect(handle, out var outer);
        // The outer rectangle includes the invisible resize border and shadow; the crop further
        // down removes them.
        int width = outer.Right - outer.Left, height = outer.Bottom - outer.Top;
        var pixels = new byte[width * height * 4];
        var screen = GetDC(IntPtr.Zero);
        var memory = CreateCompatibleDC(screen);
        var bitmap = CreateCompatibleBitmap(screen, width, height);
        try
        {
            // The bitmap must be selected into the memory context for PrintWindow to draw into it,
            // and deselected again before GetDIBits reads it.
            var previous = SelectObject(memory, bitmap);
            // PW_RENDERFULLCONTENT: also what DirectX and WPF draw.
            if (!PrintWindow(handle, memory, 2)) throw new ScreenshotException($"Windows could not draw the window '{window.Title}'.");
            SelectObject(memory, previous);
            // A negative height asks for a top-down DIB, so row 0 of pixels is the top of the
            // window, as the row loop below assumes; 32 bits a pixel gives BGRA rows with no
            // padding.
            var header = new BitmapInfoHeader { Size = 40, Width = width, Height = -height, Planes = 1, BitCount = 32 };
            if (GetDIBits(memory, bitmap, 0, (uint)height, pixels, ref header, 0) == 0)
                throw new ScreenshotException($"The picture of the window '{window.Title}' could not be read.");
        }
        finally
        {
            // Runs on every path, also when PrintWindow or GetDIBits fails, so GDI handles do not
            // pile up across captures.
            DeleteObject(bitmap);
            DeleteDC(memory);
            ReleaseDC(IntPtr.Zero, screen);
        }
        // Cut to the visible frame (no drop shadow), then scale.
        int left = Math.Clamp(window.X - outer.Left, 0, width), top = Math.Clamp(window.Y - outer.Top, 0, height);
        // Example: an outer rectangle at x 90, 1220 wide, with a DWM frame at x 100, 1200 wide,
        // gives left 10 and frameWidth 1200; the clamps keep the crop inside the bitmap if the two
        // rectangles disagree.
        int frameWidth = Math.Min(window.Width, width - left), frameHeight = Math.Min(window.Height, height - top);
        // The image only ever shrinks: maxWidth 1000 with frameWidth 2000 gives scale 0.5 and a
        // 1000-pixel-wide image, while a narrower frame keeps scale 1.
        var scale = maxWidth is { } max && frameWidth > max ? (double)max / frameWidth : 1.0;
        int outWidth = Math.Max(1, (int)(frameWidth * scale)), outHeight = Math.Max(1, (int)(frameHeight * scale));
        // Each output row is one filter byte, left at 0 by the new array, followed by four bytes a
        // pixel, which is the layout Png expects.
        var rows = new byte[outHeight * (outWidth * 4 + 1)];
        for (var y = 0; y < outHeight; y++)
        {
            var row = y * (outWidth * 4 + 1);
            for (var x = 0; x < outWidth; x++)
            {
                // Nearest-pixel sampling: at scale 0.5, output x 3 reads source column left + 6,
                // with no blending.
                var source = ((top + (int)(y / scale)) * width + left + (int)(x / scale)) * 4;
                var target = row + 1 + x * 4;
                // BGRA to RGBA, fully opaque.
                rows[target] = pixels[source + 2];
                rows[target + 1] = pixels[source + 1];
                rows[target + 2] = pixels[source];
                rows[target + 3] = 255;
            }
        }
        return new CapturedImage(Png(rows, outWidth, outHeight), outWidth, outHeight);
    }

    /// <summary>A PNG of 8-bit RGBA rows, each already led by its filter byte (0).</summary>
    internal static byte[] Png(byte[] rows, int width, int height)
    {
        using var file = new MemoryStream();
        file.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        // Bit depth 8 and colour type 6 (truecolour with alpha) per the PNG header layout; the
        // last three bytes stay 0.
        header[8] = 8;
        header[9] = 6;
        Chunk(file, "IHDR", header);
        using (var packed = new MemoryStream())
        {
            // The zlib stream is disposed before ToArray so its last block and checksum reach
            // packed; leaveOpen keeps packed readable.
            using (var zlib = new ZLibStream(packed, CompressionLevel.Fastest, leaveOpen: true)) zlib.Write(rows);
            Chunk(file, "IDAT", packed.ToArray());
        }
        Chunk(file, "IEND", []);
        return file.ToArray();
    }

    private static void Chunk(Stream file, string type, byte[] data)
    {
        var head = new byte[8];
        BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
        System.Text.Encoding.ASCII.GetBytes(type, head.AsSpan(4));
        file.Write(head);
        file.Write(data);
        // The CRC covers the chunk type and data but not the length field; it starts from all ones
        // and is inverted at the end, as PNG requires.
        var crc = Crc(Crc(0xFFFFFFFFu, head.AsSpan(4)), data) ^ 0xFFFFFFFFu;
        var tail = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(tail, crc);
        file.Write(tail);
    }

    private static uint Crc(uint crc, ReadOnlySpan<byte> data)
    {
        foreach (var b in data)
        {
            crc ^= b;
            // Bitwise CRC-32 with the reflected polynomial, eight shift steps a byte and no lookup
            // table.
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
        }
        return crc;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapInfoHeader
    {
        public int Size, Width, Height;
        public short Planes, BitCount;
        public int Compression, SizeImage, XPelsPerMeter, YPelsPerMeter, ClrUsed, ClrImportant;
    }

    [DllImport("user32.dll")] private static extern bool PrintWindow(IntPtr handle, IntPtr dc, uint flags);
    [DllImport("user32.dll")] private static extern IntPtr GetDC(IntPtr handle);
    [DllImport("user32.dll")] private static extern int ReleaseDC(IntPtr handle, IntPtr dc);
    [DllImport("gdi32.dll")] private static extern IntPtr CreateCompatibleDC(IntPtr dc);
    [DllImport("gdi32.dll")] private static extern IntPtr CreateCompatibleBitmap(IntPtr dc, int width, int height);
    [DllImport("gdi32.dll")] private static extern IntPtr SelectObject(IntPtr dc, IntPtr item);
    [DllImport("gdi32.dll")] private static extern bool DeleteObject(IntPtr item);
    [DllImport("gdi32.dll")] private static extern bool DeleteDC(IntPtr dc);
    [DllImport("gdi32.dll")] private static extern int GetDIBits(IntPtr dc, IntPtr bitmap, uint start, uint lines, byte[] bits, ref BitmapInfoHeader header, uint usage);
}
