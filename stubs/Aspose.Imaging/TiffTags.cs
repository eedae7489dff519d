// Part of the Aspose.Imaging stand-in: reads bits per pixel from the TIFF tags of each page and
// writes an uncompressed 1-bit TIFF, the two things libgdiplus can't do.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Aspose.Imaging
{
    internal static class TiffTags
    {
        private const ushort BitsPerSampleTag = 258;
        private const ushort SamplesPerPixelTag = 277;

        /// <summary>
        /// Bits per pixel (bits per sample times samples per pixel) of each page, in page order.
        /// </summary>
        public static int[] ReadBitsPerPixel(byte[] data)
        {
            bool little = data[0] == (byte)'I';
            uint U32(long at) => little ? BitConverter.ToUInt32(data, (int)at) : (uint)(data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3]);
            ushort U16(long at) => little ? BitConverter.ToUInt16(data, (int)at) : (ushort)(data[at] << 8 | data[at + 1]);

            var result = new List<int>();
            long ifd = U32(4);
            while (ifd != 0 && ifd + 2 <= data.Length && result.Count < 10000)
            {
                int entries = U16(ifd);
                int bitsPerSample = 1;
                int samplesPerPixel = 1;
                for (int i = 0; i < entries; i++)
                {
                    long entry = ifd + 2 + 12 * i;
                    ushort tag = U16(entry);
                    uint count = U32(entry + 4);
                    if (tag == BitsPerSampleTag)
                    {
                        // One SHORT per sample: up to two fit in the entry, more sit at the offset.
                        bitsPerSample = count <= 2 ? U16(entry + 8) : U16(U32(entry + 8));
                    }
                    else if (tag == SamplesPerPixelTag)
                    {
                        samplesPerPixel = U16(entry + 8);
                    }
                }
                result.Add(bitsPerSample * samplesPerPixel);
                ifd = U32(ifd + 2 + 12 * entries);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Writes the bitmap as a single-page, uncompressed, 1-bit TIFF (WhiteIsZero): a pixel darker
        /// than mid-grey is black.
        /// </summary>
        public static void WriteBilevel(Bitmap bitmap, Stream stream)
        {
            int width = bitmap.Width, height = bitmap.Height;
            int rowBytes = (width + 7) / 8;
            var pixels = new byte[rowBytes * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    System.Drawing.Color c = bitmap.GetPixel(x, y);
                    if (c.A > 0 && (c.R * 299 + c.G * 587 + c.B * 114) / 1000 < 128)
                    {
                        pixels[y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }

            const int entryCount = 9;
            int ifdOffset = 8;
            int dataOffset = ifdOffset + 2 + entryCount * 12 + 4;
            var writer = new BinaryWriter(stream);
            writer.Write((byte)'I'); writer.Write((byte)'I'); writer.Write((ushort)42); writer.Write((uint)ifdOffset);
            writer.Write((ushort)entryCount);
            void Entry(ushort tag, ushort type, uint value)
            {
                writer.Write(tag); writer.Write(type); writer.Write(1u);
                if (type == 3) { writer.Write((ushort)value); writer.Write((ushort)0); } else { writer.Write(value); }
            }
            Entry(256, 4, (uint)width);          // ImageWidth
            Entry(257, 4, (uint)height);         // ImageLength
            Entry(258, 3, 1);                    // BitsPerSample
            Entry(259, 3, 1);                    // Compression: none
            Entry(262, 3, 0);                    // Photometric: WhiteIsZero
            Entry(273, 4, (uint)dataOffset);     // StripOffsets
            Entry(277, 3, 1);                    // SamplesPerPixel
            Entry(278, 4, (uint)height);         // RowsPerStrip
            Entry(279, 4, (uint)pixels.Length);  // StripByteCounts
            writer.Write(0u);                    // no next page
            writer.Write(pixels);
            writer.Flush();
        }
    }
}
