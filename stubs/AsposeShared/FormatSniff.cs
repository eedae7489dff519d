// Stand-in helper shared by the Aspose stand-ins: tells a stream's container by its content -
// the stream names of an OLE2 compound file, the content types and parts of a zip package, or
// the first bytes - for the file-format detection the callers ask for.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace AsposeStandIn
{
    internal sealed class FormatSniff
    {
        public byte[] Bytes { get; }
        public bool IsOle { get; }
        public bool IsZip { get; }
        /// <summary>[Content_Types].xml of a zip package, else empty.</summary>
        public string ContentTypes { get; } = string.Empty;
        /// <summary>The "mimetype" entry of an OpenDocument package, else empty.</summary>
        public string OdfMimeType { get; } = string.Empty;
        public string[] ZipParts { get; } = new string[0];

        public FormatSniff(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Bytes = ms.ToArray();
            IsOle = StartsWith(0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1);
            IsZip = StartsWith(0x50, 0x4B, 0x03, 0x04);
            if (IsZip)
            {
                try
                {
                    using (var zip = new ZipArchive(new MemoryStream(Bytes), ZipArchiveMode.Read))
                    {
                        ZipParts = zip.Entries.Select(e => e.FullName).ToArray();
                        ContentTypes = ReadEntry(zip, "[Content_Types].xml");
                        OdfMimeType = ReadEntry(zip, "mimetype").Trim();
                    }
                }
                catch (InvalidDataException)
                {
                }
            }
        }

        public bool StartsWith(params byte[] pattern)
        {
            return Bytes.Length >= pattern.Length && !pattern.Where((t, i) => Bytes[i] != t).Any();
        }

        /// <summary>True when the compound file holds a storage or stream of this name.</summary>
        public bool HasOleStream(string name)
        {
            if (!IsOle)
                return false;
            var pattern = Encoding.Unicode.GetBytes(name + "\0");
            for (int i = 0; i + pattern.Length <= Bytes.Length; i++)
            {
                int k = 0;
                while (k < pattern.Length && Bytes[i + k] == pattern[k])
                    k++;
                if (k == pattern.Length)
                    return true;
            }
            return false;
        }

        public bool HasContentType(string contentType)
        {
            return ContentTypes.IndexOf(contentType, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public string Text(int max = 4096)
        {
            return Encoding.UTF8.GetString(Bytes, 0, Math.Min(max, Bytes.Length));
        }

        private static string ReadEntry(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name);
            if (entry == null)
                return string.Empty;
            using (var reader = new StreamReader(entry.Open()))
                return reader.ReadToEnd();
        }
    }
}
