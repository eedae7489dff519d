using System;
using System.IO;
using System.Text;

namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    /// Compressed RTF as message stores keep it (PidTagRtfCompressed, the public MS-OXRTFCP
    /// format): a 16-byte header (compressed size, raw size, "LZFu" or "MELA", CRC) followed by
    /// LZ77 data over a 4096-byte dictionary that starts with a fixed RTF prefix.
    /// </summary>
    public sealed class RtfInMsgCompresserDecompresser
    {
        private const uint CompressedType = 0x75465A4C;   // "LZFu"
        private const uint UncompressedType = 0x414C454D; // "MELA"
        private const int HeaderSize = 16;
        private const int DictionarySize = 4096;
        /// <summary>
        /// A reference keeps length minus 2 in 4 bits, so match lengths run from 2 (0x0) to 17
        /// (0xF).
        /// </summary>
        private const int MaxMatch = 17;

        /// <summary>
        /// Both directions copy these bytes to dictionary position 0 and start writing right after
        /// them, so references into the prefix decode to the same bytes on both sides.
        /// </summary>
        private const string InitialDictionary =
            "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx";

        // Latin-1 maps each byte to the char of the same value, so RTF bytes survive the string.
        private static readonly Encoding RtfEncoding = Encoding.GetEncoding(28591);
        private static readonly byte[] Prefix = RtfEncoding.GetBytes(InitialDictionary);
        /// <summary>
        /// The instance holds no state between calls. Each call builds its own dictionary and
        /// streams.
        /// </summary>
        private static readonly RtfInMsgCompresserDecompresser Instance = new RtfInMsgCompresserDecompresser();

        private RtfInMsgCompresserDecompresser()
        {
        }

        public static RtfInMsgCompresserDecompresser GetInstance() => Instance;

        /// <summary>
        /// Unpacks a compressed RTF stream; uncompressed gets the raw RTF bytes and the return value
        /// is the same RTF as text.
        /// </summary>
        public string DecompressRtf(byte[] compressed, out byte[] uncompressed)
        {
            // Null or too-short input gives empty text and an empty array rather than an
            // exception.
            if (compressed == null || compressed.Length < HeaderSize)
            {
                uncompressed = new byte[0];
                return string.Empty;
            }

            var compSize = BitConverter.ToUInt32(compressed, 0);
            var rawSize = (int)BitConverter.ToUInt32(compressed, 4);
            var type = BitConverter.ToUInt32(compressed, 8);
            // The compressed size counts the bytes after its own 4-byte field, hence the +4. For
            // example, a size of 100 gives end 104. The long sum cannot overflow, and the Min
            // keeps reads inside the array when the header claims more.
            var end = (int)Math.Min(compressed.Length, (long)compSize + 4);

            if (type == UncompressedType)
            {
                // The stored bytes are taken as they are. A raw size larger than what is present
                // is cut to the bytes actually in the array.
                uncompressed = new byte[Math.Min(rawSize, compressed.Length - HeaderSize)];
                Array.Copy(compressed, HeaderSize, uncompressed, 0, uncompressed.Length);
                return RtfEncoding.GetString(uncompressed);
            }

            if (type != CompressedType)
            {
                throw new InvalidDataException($"Unknown compressed RTF type 0x{type:X8}.");
            }

            var dictionary = NewDictionary();
            // Writing starts just past the prefix, the same position CompressRtf starts from.
            var writePos = Prefix.Length;
            var output = new MemoryStream(rawSize);
            var pos = HeaderSize;
            while (pos < end)
            {
                // Each control byte governs up to 8 tokens, lowest bit first. A 0 bit is one
                // literal byte, and a 1 bit is a 2-byte reference.
                var control = compressed[pos++];
                for (var bit = 0; bit < 8 && pos < end; bit++)
                {
                    if ((control & (1 << bit)) == 0)
                    {
                        var b = compressed[pos++];
                        output.WriteByte(b);
                        dictionary[writePos] = b;
                        // The dictionary is circular, so after 4096 bytes new output overwrites
                        // the oldest.
                        writePos = (writePos + 1) % DictionarySize;
                        continue;
                    }

                    // A reference needs two bytes, so a flagged token with only one byte left ends
                    // decoding.
                    if (pos + 1 >= end)
                    {
                        pos = end;
                        break;
                    }

                    // References are big-endian. The top 12 bits are a dictionary offset and the
                    // low 4 bits are the length minus 2. For example, 0x1234 gives offset 0x123
                    // and length 6.
                    var reference = (compressed[pos] << 8) | compressed[pos + 1];
                    pos += 2;
                    var offset = reference >> 4;
                    var length = (reference & 0x0F) + 2;
                    if (offset == writePos)
                    {
                        // A reference to the write position marks the end of the data.
                        pos = end;
                        break;
                    }

                    // Copying one byte at a time lets a reference that overlaps the write position
                    // repeat bytes it has just written.
                    for (var i = 0; i < length; i++)
                    {
                        var b = dictionary[(offset + i) % DictionarySize];
                        output.WriteByte(b);
                        dictionary[writePos] = b;
                        writePos = (writePos + 1) % DictionarySize;
                    }
                }
            }

            uncompressed = output.ToArray();
            // Output longer than the header's raw size is trimmed to it. Shorter output is kept as
            // it is.
            if (uncompressed.Length > rawSize)
            {
                Array.Resize(ref uncompressed, rawSize);
            }

            return RtfEncoding.GetString(uncompressed);
        }

        /// <summary>
        /// Packs RTF text into the "LZFu" compressed form with its header and CRC.
        /// </summary>
        public byte[] CompressRtf(string rtf)
        {
            // Null is treated as empty text. Characters outside Latin-1 go through the encoding's
            // replacement fallback, so they do not round-trip.
            var input = RtfEncoding.GetBytes(rtf ?? string.Empty);
            var dictionary = NewDictionary();
            var writePos = Prefix.Length;
            // This counts the dictionary positions holding real data, so FindMatch never matches
            // bytes that were never written. Once the dictionary wraps, it stays at 4096.
            var filled = Prefix.Length;
            var data = new MemoryStream();
            var run = new MemoryStream();
            var control = 0;
            var bit = 0;
            var pos = 0;

            while (true)
            {
                // Empty input still produces one control byte and the end marker.
                var done = pos >= input.Length;
                if (done)
                {
                    // End marker: a reference to the current write position.
                    control |= 1 << bit;
                    // The marker's offset is writePos and its length field is 0. The decoder has
                    // advanced its own write position identically, so it sees the match and stops.
                    run.WriteByte((byte)(writePos >> 4));
                    run.WriteByte((byte)((writePos & 0x0F) << 4));
                }
                else
                {
                    FindMatch(input, pos, dictionary, writePos, filled, out var matchOffset, out var matchLength);
                    var count = 1;
                    // A 2-byte reference gains nothing over a single literal, so only matches of 2
                    // or more become references.
                    if (matchLength >= 2)
                    {
                        control |= 1 << bit;
                        var reference = (matchOffset << 4) | (matchLength - 2);
                        run.WriteByte((byte)(reference >> 8));
                        run.WriteByte((byte)reference);
                        count = matchLength;
                    }
                    else
                    {
                        run.WriteByte(input[pos]);
                    }

                    for (var i = 0; i < count; i++)
                    {
                        dictionary[writePos] = input[pos++];
                        writePos = (writePos + 1) % DictionarySize;
                        if (filled < DictionarySize)
                        {
                            filled++;
                        }
                    }
                }

                // A control byte is emitted ahead of its tokens because the decoder reads it
                // first. The final group may hold fewer than 8 tokens.
                if (++bit == 8 || done)
                {
                    data.WriteByte((byte)control);
                    run.WriteTo(data);
                    run.SetLength(0);
                    control = 0;
                    bit = 0;
                }

                if (done)
                {
                    break;
                }
            }

            var body = data.ToArray();
            var result = new byte[HeaderSize + body.Length];
            // The stored size excludes the size field itself, so it is body length plus 12. For
            // example, a 20-byte body gives 32, and the decoder's end becomes 36, the whole array.
            BitConverter.GetBytes((uint)(body.Length + HeaderSize - 4)).CopyTo(result, 0);
            BitConverter.GetBytes((uint)input.Length).CopyTo(result, 4);
            BitConverter.GetBytes(CompressedType).CopyTo(result, 8);
            // The CRC covers only the body after the 16-byte header.
            BitConverter.GetBytes(Calculations.ComputeCrc(body, 0, body.Length)).CopyTo(result, 12);
            body.CopyTo(result, HeaderSize);
            return result;
        }

        /// <summary>
        /// The longest run of the dictionary (as the decoder will see it, copying byte by byte)
        /// that matches the input at pos.
        /// </summary>
        private static void FindMatch(byte[] input, int pos, byte[] dictionary, int writePos, int filled,
            out int bestOffset, out int bestLength)
        {
            bestOffset = 0;
            bestLength = 0;
            // A match can neither exceed 17 bytes nor run past the end of the input.
            var maxLength = Math.Min(MaxMatch, input.Length - pos);
            if (maxLength < 2)
            {
                return;
            }

            // Every offset is scanned for each input position, stopping early once a match reaches
            // the maximum length.
            for (var offset = 0; offset < DictionarySize; offset++)
            {
                // Only written positions count, and the write position itself is the end marker.
                if (offset == writePos || (filled < DictionarySize && offset >= writePos))
                {
                    continue;
                }

                if (dictionary[offset] != input[pos])
                {
                    continue;
                }

                var length = 1;
                while (length < maxLength)
                {
                    var index = (offset + length) % DictionarySize;
                    // This is how far the index lies ahead of the write position, going around the
                    // circle. For example, with writePos 10, offset 8 and length 2, the index is
                    // 10 and the distance is 0, so the byte comes from input[pos].
                    var distance = (index - writePos + DictionarySize) % DictionarySize;
                    // Positions the copy itself has just written hold the input bytes already matched.
                    var value = distance < length ? input[pos + distance] : dictionary[index];
                    if (value != input[pos + length])
                    {
                        break;
                    }

                    length++;
                }

                // The strict comparison keeps the lowest offset among matches of equal length.
                if (length > bestLength)
                {
                    bestLength = length;
                    bestOffset = offset;
                    if (length == maxLength)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Positions after the prefix start as zero bytes.
        /// </summary>
        private static byte[] NewDictionary()
        {
            var dictionary = new byte[DictionarySize];
            Prefix.CopyTo(dictionary, 0);
            return dictionary;
        }
    }
}
