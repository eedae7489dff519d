// Stand-in for Aspose.Words' FileFormatUtil.DetectFileFormat: tells Word formats apart by
// container and main-part content type.
using AsposeStandIn;
using System.IO;

namespace Aspose.Words
{
    public enum LoadFormat { Unknown, Doc, Dot, Docx, Docm, Dotx, Dotm, FlatOpc, Rtf, Html, Mhtml, Odt }

    public partial class FileFormatInfo
    {
        internal FileFormatInfo(LoadFormat loadFormat)
        {
            LoadFormat = loadFormat;
        }

        public LoadFormat LoadFormat { get; }
    }

    public static partial class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(Stream stream)
        {
            var s = new FormatSniff(stream);
            if (s.HasOleStream("WordDocument"))
                // The template bit (fDot) and the encryption bit (fEncrypted) are in the FIB's
                // flags at offset 10 of the WordDocument stream.
                return new FileFormatInfo((FibFlags(s) & 1) != 0 ? LoadFormat.Dot : LoadFormat.Doc) { IsEncrypted = (FibFlags(s) & 0x100) != 0 };
            if (s.HasOleStream("EncryptedPackage"))
                return new FileFormatInfo(LoadFormat.Docx) { IsEncrypted = true };
            if (s.HasContentType("wordprocessingml.document.main+xml"))
                return new FileFormatInfo(LoadFormat.Docx);
            if (s.HasContentType("ms-word.document.macroEnabled.main+xml"))
                return new FileFormatInfo(LoadFormat.Docm);
            if (s.HasContentType("wordprocessingml.template.main+xml"))
                return new FileFormatInfo(LoadFormat.Dotx);
            if (s.HasContentType("ms-word.template.macroEnabledTemplate.main+xml"))
                return new FileFormatInfo(LoadFormat.Dotm);
            return new FileFormatInfo(LoadFormat.Unknown);
        }

        /// <summary>
        /// The FIB starts with wIdent 0xA5EC; the stand-in finds it on a 512-byte sector boundary
        /// and reads its 16 flag bits at offset 10 (fDot is bit 0, fEncrypted bit 8).
        /// </summary>
        private static int FibFlags(FormatSniff s)
        {
            for (int i = 512; i + 11 < s.Bytes.Length; i += 512)
            {
                if (s.Bytes[i] == 0xEC && s.Bytes[i + 1] == 0xA5)
                    return s.Bytes[i + 10] | s.Bytes[i + 11] << 8;
            }
            return 0;
        }
    }
}
