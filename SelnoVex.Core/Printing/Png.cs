/*
 * Writes a MonoBitmap as a one-bit greyscale PNG, so an imported picture can be stored in an
 * ImageElement as ordinary image data.
 */
using System.IO.Compression;

namespace SelnoVex.Core.Printing;

public static class Png
{
    public static byte[] FromMono(MonoBitmap b)
    {
        // PNG grey 1 is white, the bitmap's 1 is black, so each row is inverted behind its
        // filter byte (0, none).
        var raw = new MemoryStream();
        for (int y = 0; y < b.Height; y++)
        {
            raw.WriteByte(0);
            for (int i = 0; i < b.BytesPerRow; i++) raw.WriteByte((byte)~b.Data[y * b.BytesPerRow + i]);
        }
        var packed = new MemoryStream();
        using (var z = new ZLibStream(packed, CompressionLevel.Optimal, leaveOpen: true)) raw.WriteTo(z);

        var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        var head = new byte[13];
        BigEndian(head, 0, (uint)b.Width); BigEndian(head, 4, (uint)b.Height);
        head[8] = 1; // bit depth; colour type 0 (grey), deflate, filter 0, no interlace
        Chunk(png, "IHDR", head);
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var len = new byte[4]; BigEndian(len, 0, (uint)data.Length);
        s.Write(len);
        var body = new byte[4 + data.Length];
        System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
        data.CopyTo(body, 4);
        s.Write(body);
        var crc = new byte[4]; BigEndian(crc, 0, Crc(body));
        s.Write(crc);
    }

    private static uint Crc(byte[] data)
    {
        uint c = 0xFFFFFFFF;
        foreach (var d in data)
        {
            c ^= d;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        return ~c;
    }

    private static void BigEndian(byte[] a, int at, uint v)
    {
        a[at] = (byte)(v >> 24); a[at + 1] = (byte)(v >> 16); a[at + 2] = (byte)(v >> 8); a[at + 3] = (byte)v;
    }
}
