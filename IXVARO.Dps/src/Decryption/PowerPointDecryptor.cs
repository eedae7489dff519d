using System.IO;
using Aspose.Slides;
using Aspose.Slides.Export;
using NPOI.POIFS.FileSystem;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Decryption
{
    /// <summary>
    /// Legacy (binary) PowerPoint files: protection shows in the Current User stream, whose header
    /// token changes for an encrypted presentation. Removing it goes through Aspose.Slides. A
    /// protected Open XML presentation met under this decryptor is handed to the package
    /// decryption.
    /// </summary>
    public class PowerPointDecryptor : OpenXmlDecryptor
    {
        /// <summary>
        /// Compared with the four bytes read at offset 12 of the Current User stream; any other
        /// value there, or a stream too short to hold it, counts as not encrypted.
        /// </summary>
        private const uint EncryptedHeaderToken = 0xF3D1C4DF;

        /// <summary>
        /// Declared with new, so it hides the base method instead of overriding it: a call through
        /// an OpenXmlDecryptor reference runs the base check.
        /// </summary>
        public new bool IsEncrypted(Stream inputStream)
        {
            if (!IsCompoundFile(inputStream))
                return false;
            var root = new POIFSFileSystem(inputStream).Root;
            // An EncryptedPackage entry is an Open XML package inside a compound file, so it
            // counts as encrypted and is decrypted through TryDecryptPackage.
            if (root.HasEntry("EncryptedPackage"))
                return true;
            if (!root.HasEntry("Current User"))
                return false;

            using (var reader = new BinaryReader(root.CreateDocumentInputStream("Current User")))
            {
                // CurrentUserAtom: record header (8 bytes), size (4 bytes), then the header token.
                if (reader.BaseStream.Length < 16)
                    return false;
                // Offset 12 skips the 8-byte record header and the 4-byte size.
                reader.BaseStream.Seek(12, SeekOrigin.Begin);
                return reader.ReadUInt32() == EncryptedHeaderToken;
            }
        }

        protected override bool IsEncrypted(string inputFile, byte[] inputBuffer)
        {
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                return IsEncrypted(stream);
            }
        }

        protected override bool DecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile)
        {
            // The package path is tried first, so a binary presentation reaches Aspose.Slides only
            // after that attempt fails.
            if (TryDecryptPackage(inputFile, inputBuffer, password, out var package))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                File.WriteAllBytes(outputFile, package);
                return true;
            }

            var sourceFile = inputFile;
            if (inputBuffer != null)
            {
                // Aspose.Slides is given a path, so an in-memory input goes to a temp file first,
                // which the finally block removes even when loading or saving throws.
                sourceFile = Path.GetTempFileName();
                File.WriteAllBytes(sourceFile, inputBuffer);
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                var presentation = new Presentation(sourceFile, new LoadOptions { Password = password });
                presentation.Save(outputFile, SaveFormat.Ppt, null);
                return true;
            }
            finally
            {
                if (inputBuffer != null)
                    File.Delete(sourceFile);
            }
        }

        protected override bool DecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer)
        {
            if (TryDecryptPackage(inputFile, inputBuffer, password, out outputBuffer))
                return true;

            var tempFile = Path.GetTempFileName();
            try
            {
                // TryDecryptPackage has already assigned outputBuffer, so it is cleared again and
                // a failed decryption returns null.
                outputBuffer = null;
                if (!DecryptToFile(inputFile, inputBuffer, password, tempFile))
                    return false;
                outputBuffer = File.ReadAllBytes(tempFile);
                return true;
            }
            finally
            {
                File.Delete(tempFile);
            }
        }
    }
}
