// Stand-in for an image library: draws digits (the picture code, a coach's id) into a grayscale PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DorteFenService
{
    static class Png
    {
        // 5x7 digit glyphs, one row per number, high bit = leftmost pixel.
        static readonly byte[][] Font =
        {
            new byte[] { 14, 17, 19, 21, 25, 17, 14 }, new byte[] { 4, 12, 4, 4, 4, 4, 14 },
            new byte[] { 14, 17, 1, 2, 4, 8, 31 }, new byte[] { 31, 2, 4, 2, 1, 17, 14 },
            new byte[] { 2, 6, 10, 18, 31, 2, 2 }, new byte[] { 31, 16, 30, 1, 1, 17, 14 },
            new byte[] { 6, 8, 16, 30, 17, 17, 14 }, new byte[] { 31, 1, 2, 4, 8, 8, 8 },
            new byte[] { 14, 17, 17, 14, 17, 17, 14 }, new byte[] { 14, 17, 17, 15, 1, 2, 12 },
        };

        /// <summary>The digits of text (other characters leave a gap), dark on light, with light noise dots.</summary>
        public static byte[] Text(string text, int scale = 4)
        {
            int pad = 2 * scale, cw = 5 * scale, gap = 2 * scale;
            int w = 2 * pad + text.Length * cw + Math.Max(0, text.Length - 1) * gap, h = 2 * pad + 7 * scale + scale;
            var px = new byte[w * h];
            Array.Fill(px, (byte)236);
            var rnd = new Random(text.GetHashCode());
            for (int n = 0; n < w * h / 12; n++) px[rnd.Next(px.Length)] = (byte)rnd.Next(150, 210);
            for (int k = 0; k < text.Length; k++)
            {
                int d = text[k] - '0';
                if (d < 0 || d > 9) continue;
                int x0 = pad + k * (cw + gap), y0 = pad + rnd.Next(scale + 1);
                for (int row = 0; row < 7; row++)
                    for (int col = 0; col < 5; col++)
                        if ((Font[d][row] >> (4 - col) & 1) == 1)
                            for (int dy = 0; dy < scale; dy++)
                                for (int dx = 0; dx < scale; dx++)
                                    px[(y0 + row * scale + dy) * w + x0 + col * scale + dx] = 30;
            }
            return Encode(w, h, px);
        }

        static byte[] Encode(int w, int h, byte[] gray)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < h; y++)
                {
                    z.WriteByte(0);
                    z.Write(gray, y * w, w);
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            Be(ihdr, 0, w);
            Be(ihdr, 4, h);
            ihdr[8] = 8; // bit depth; colour type 0 (gray), no interlace
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Be(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Be(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (var b in head[4..]) crc = Step(crc, b);
            foreach (var b in data) crc = Step(crc, b);
            var tail = new byte[4];
            Be(tail, 0, (int)~crc);
            s.Write(tail);
        }

        static uint Step(uint crc, byte b)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }
}
