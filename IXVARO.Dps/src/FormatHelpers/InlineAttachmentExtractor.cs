using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace IXVARO.Dps.FormatHelpers
{
    /// <summary>
    /// Reads the parts of an Office web-page attachment file (oledata.mso / editdata.mso). An
    /// "ActiveMime" file holds one zlib-compressed part after its header; any other content is
    /// taken as one part as it stands. Each part is named by its position.
    /// </summary>
    internal static class InlineAttachmentExtractor
    {
        private const string ActiveMimeMagic = "ActiveMime";
        private const int ActiveMimeDataOffset = 0x32;

        public static IEnumerable<KeyValuePair<string, byte[]>> EnumerateMsoPackage(Stream input)
        {
            byte[] data;
            using (var copy = new MemoryStream())
            {
                input.CopyTo(copy);
                data = copy.ToArray();
            }

            if (data.Length > ActiveMimeDataOffset && Encoding.ASCII.GetString(data, 0, ActiveMimeMagic.Length) == ActiveMimeMagic)
            {
                // The zlib stream normally starts at 0x32; otherwise at the first zlib header.
                int start = data[ActiveMimeDataOffset] == 0x78 ? ActiveMimeDataOffset : System.Array.IndexOf(data, (byte)0x78, ActiveMimeMagic.Length);
                if (start < 0) yield break;
                yield return new KeyValuePair<string, byte[]>("0", Inflate(data, start + 2));
            }
            else if (data.Length > 0)
            {
                yield return new KeyValuePair<string, byte[]>("0", data);
            }
        }

        private static byte[] Inflate(byte[] data, int offset)
        {
            using (var deflate = new DeflateStream(new MemoryStream(data, offset, data.Length - offset), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                deflate.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
