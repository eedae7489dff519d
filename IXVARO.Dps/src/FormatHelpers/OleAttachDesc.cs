namespace IXVARO.Dps.FormatHelpers
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Reads the file name out of an attachment descriptor stream made of length-prefixed ANSI
    /// strings.
    /// </summary>
    public class OleAttachDesc
    {
        /// <summary>
        /// The name is chosen in this order: long file name, then full name, then display name with
        /// the extension appended. If none of these exists, or if reading fails, the result is an
        /// empty string. The BinaryReader disposes the passed stream.
        /// </summary>
        public static String GetFileName(Stream attachDesc) {
            try {
                using (BinaryReader br = new BinaryReader(attachDesc)) {
                    // Skips a 2-byte header before the first string.
                    br.ReadUInt16();
                    String wordInstallLoc = ReadLPAnsiString(br);
                    String className = ReadLPAnsiString(br);
                    String displayName = ReadLPAnsiString(br);
                    String longFileName = ReadLPAnsiString(br);
                    String fullName = ReadLPAnsiString(br);
                    String ext = ReadLPAnsiString(br);

                    if (!String.IsNullOrEmpty(longFileName))
                        return longFileName;
                    if (!String.IsNullOrEmpty(fullName))
                        return fullName;
                    if (!String.IsNullOrEmpty(displayName))
                        if (!String.IsNullOrEmpty(ext))
                            return string.Format("{0}.{1}", displayName, ext);
                        else
                            return displayName;

                    return "";

                }
            } catch {
                return "";
            }
        }
        /// <summary>
        /// A one-byte length is followed by that many bytes, so each string is at most 255 bytes. A
        /// read failure yields an empty string, and the fields that follow it may then be
        /// misaligned.
        /// </summary>
        private static String ReadLPAnsiString (BinaryReader reader) {
            try {
                Int32 count = reader.ReadByte();
                return Encoding.Default.GetString(reader.ReadBytes(count));
            } catch {
                return "";
            }
        }


    }
}
