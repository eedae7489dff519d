// Stand-in for Chilkat.Gzip (Chilkat's .NET Framework library, not served by any registry): gzip
// decompression from file or memory to file or memory (done by the served SharpZipLib), and the
// header check ExamineFile/ExamineMemory, which also reads the stored file name and comment into
// Filename and Comment (as a decompression does). As with the other Chilkat stand-ins,
// UnlockComponent refuses every code.
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace Chilkat
{
    public class Gzip : DecompressorBase
    {
        private const int FlagHeaderCrc = 0x02;
        private const int FlagExtra = 0x04;
        private const int FlagName = 0x08;
        private const int FlagComment = 0x10;

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>The file name stored in the gzip header of the last data examined or
        /// decompressed; empty when the header holds none.</summary>
        public string Filename { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        public bool ExamineFile(string inGzPath)
        {
            LastErrorText = string.Empty;
            try
            {
                using (var input = File.OpenRead(inGzPath))
                {
                    return Examine(input);
                }
            }
            catch (Exception ex)
            {
                LastErrorText = "ExamineFile: " + ex.Message;
                return false;
            }
        }

        public bool ExamineMemory(byte[] inGzData)
        {
            LastErrorText = string.Empty;
            if (inGzData == null)
            {
                LastErrorText = "ExamineMemory: no data.";
                return false;
            }
            using (var input = new MemoryStream(inGzData, false))
            {
                return Examine(input);
            }
        }

        protected override Stream OpenDecompressor(Stream compressed)
        {
            return new GZipInputStream(compressed) { IsStreamOwner = false };
        }

        protected override void BeforeUncompress(Stream compressed)
        {
            if (compressed.CanSeek)
            {
                long start = compressed.Position;
                ReadHeader(compressed);
                compressed.Position = start;
            }
        }

        private bool Examine(Stream input)
        {
            if (!ReadHeader(input))
            {
                LastErrorText = "Examine: the data has no gzip header.";
                return false;
            }
            return true;
        }

        /// <summary>Reads the member header (RFC 1952): magic, method, flags, then the optional
        /// extra field, file name and comment.</summary>
        private bool ReadHeader(Stream input)
        {
            Filename = string.Empty;
            Comment = string.Empty;
            var fixedPart = new byte[10];
            if (input.Read(fixedPart, 0, 10) != 10 || fixedPart[0] != 0x1F || fixedPart[1] != 0x8B || fixedPart[2] != 8)
            {
                return false;
            }
            int flags = fixedPart[3];
            if ((flags & FlagExtra) != 0)
            {
                int lo = input.ReadByte(), hi = input.ReadByte();
                if (hi < 0) return false;
                input.Seek(lo | (hi << 8), SeekOrigin.Current);
            }
            if ((flags & FlagName) != 0)
            {
                Filename = ReadZeroTerminated(input);
            }
            if ((flags & FlagComment) != 0)
            {
                Comment = ReadZeroTerminated(input);
            }
            if ((flags & FlagHeaderCrc) != 0)
            {
                input.Seek(2, SeekOrigin.Current);
            }
            return true;
        }

        private static string ReadZeroTerminated(Stream input)
        {
            var bytes = new MemoryStream();
            int b;
            while ((b = input.ReadByte()) > 0)
            {
                bytes.WriteByte((byte)b);
            }
            return Latin1.GetString(bytes.ToArray());
        }
    }
}
