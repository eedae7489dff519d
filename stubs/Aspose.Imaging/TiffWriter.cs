// Part of the Aspose.Imaging stand-in: writes a TIFF of several pages (libgdiplus writes one page
// only). Each page is PackBits-compressed, 1-bit (WhiteIsZero) for bilevel pages and 8-8-8 RGB
// otherwise, with its resolution in the XResolution/YResolution tags.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Aspose.Imaging
{
    internal static class TiffWriter
    {
        public static void Write(Bitmap[] pages, bool[] bilevel, Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write((byte)'I'); writer.Write((byte)'I'); writer.Write((ushort)42);
            long nextIfdPointer = stream.Position;
            writer.Write(0u);

            for (int p = 0; p < pages.Length; p++)
            {
                Bitmap bitmap = pages[p];
                int width = bitmap.Width, height = bitmap.Height;
                bool bw = bilevel[p];
                byte[] data = Compress(Rows(bitmap, bw), height);

                long dataOffset = stream.Position;
                writer.Write(data);
                if ((stream.Position & 1) != 0) writer.Write((byte)0);

                long bitsOffset = stream.Position;
                writer.Write((ushort)8); writer.Write((ushort)8); writer.Write((ushort)8);
                long resolutionOffset = stream.Position;
                writer.Write((uint)Math.Round(bitmap.HorizontalResolution * 100)); writer.Write(100u);
                writer.Write((uint)Math.Round(bitmap.VerticalResolution * 100)); writer.Write(100u);

                var entries = new List<(ushort Tag, ushort Type, uint Count, uint Value)>
                {
                    (256, 4, 1, (uint)width),
                    (257, 4, 1, (uint)height),
                    (258, 3, bw ? 1u : 3u, bw ? 1u : (uint)bitsOffset),
                    (259, 3, 1, 32773),                             // PackBits
                    (262, 3, 1, bw ? 0u : 2u),                      // WhiteIsZero or RGB
                    (273, 4, 1, (uint)dataOffset),
                    (277, 3, 1, bw ? 1u : 3u),
                    (278, 4, 1, (uint)height),
                    (279, 4, 1, (uint)data.Length),
                    (282, 5, 1, (uint)resolutionOffset),
                    (283, 5, 1, (uint)resolutionOffset + 8),
                    (296, 3, 1, 2),                                 // inches
                };

                long ifdOffset = stream.Position;
                stream.Position = nextIfdPointer;
                writer.Write((uint)ifdOffset);
                stream.Position = ifdOffset;
                writer.Write((ushort)entries.Count);
                foreach (var e in entries)
                {
                    writer.Write(e.Tag); writer.Write(e.Type); writer.Write(e.Count);
                    if (e.Type == 3 && e.Count == 1) { writer.Write((ushort)e.Value); writer.Write((ushort)0); }
                    else { writer.Write(e.Value); }
                }
                nextIfdPointer = stream.Position;
                writer.Write(0u);
            }
            writer.Flush();
        }

        /// <summary>
        /// The rows of the page as bytes: 1 bit per pixel (a pixel darker than mid-grey is black) or
        /// R, G, B per pixel, transparent pixels taken as white.
        /// </summary>
        private static IEnumerable<byte[]> Rows(Bitmap bitmap, bool bilevel)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var source = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(locked.Scan0 + y * locked.Stride, source, 0, source.Length);
                    var row = new byte[bilevel ? (width + 7) / 8 : width * 3];
                    for (int x = 0; x < width; x++)
                    {
                        int a = source[x * 4 + 3];
                        int b = (source[x * 4] * a + 255 * (255 - a)) / 255;
                        int g = (source[x * 4 + 1] * a + 255 * (255 - a)) / 255;
                        int r = (source[x * 4 + 2] * a + 255 * (255 - a)) / 255;
                        if (bilevel)
                        {
                            if ((r * 299 + g * 587 + b * 114) / 1000 < 128)
                                row[x / 8] |= (byte)(0x80 >> (x % 8));
                        }
                        else
                        {
                            row[x * 3] = (byte)r; row[x * 3 + 1] = (byte)g; row[x * 3 + 2] = (byte)b;
                        }
                    }
                    yield return row;
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
        }

        /// <summary>
        /// PackBits, row by row: runs of one byte and literal stretches, at most 128 each.
        /// </summary>
        private static byte[] Compress(IEnumerable<byte[]> rows, int height)
        {
            var output = new MemoryStream();
            foreach (var row in rows)
            {
                int i = 0;
                while (i < row.Length)
                {
                    int run = 1;
                    while (i + run < row.Length && run < 128 && row[i + run] == row[i]) run++;
                    if (run > 1)
                    {
                        output.WriteByte((byte)(257 - run));
                        output.WriteByte(row[i]);
                        i += run;
                        continue;
                    }
                    int start = i;
                    while (i < row.Length && i - start < 128 && !(i + 1 < row.Length && row[i + 1] == row[i]))
                        i++;
                    if (i == start) i++;
                    output.WriteByte((byte)(i - start - 1));
                    output.Write(row, start, i - start);
                }
            }
            return output.ToArray();
        }
    }
}
