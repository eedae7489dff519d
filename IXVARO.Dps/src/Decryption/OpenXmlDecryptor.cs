using System.IO;
using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Decryption
{
    /// <summary>
    /// A password-protected Open XML document (Word, Excel, PowerPoint) is a compound file holding
    /// an EncryptionInfo stream and the encrypted zip package; decrypting it gives back the plain
    /// package, so the file type stays the same.
    /// </summary>
    public class OpenXmlDecryptor : DecryptionFormatBase
    {
        private const string EncryptedPackageStream = "EncryptedPackage";
        private const string EncryptionInfoStream = "EncryptionInfo";

        /// <summary>
        /// NPOI looks for the decryptor of Office 2010+ ("agile") encryption only among the
        /// assemblies already loaded, and it lives in NPOI.OOXML, so that is loaded first.
        /// </summary>
        static OpenXmlDecryptor()
        {
            _ = typeof(NPOI.POIFS.Crypt.Agile.AgileDecryptor).Assembly;
        }

        protected override bool IsEncrypted(string inputFile, byte[] inputBuffer)
        {
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                return IsEncrypted(stream);
            }
        }

        /// <summary>
        /// Reads from the stream's current position; a plain zip package is never encrypted.
        /// </summary>
        public static bool IsEncrypted(Stream inputStream)
        {
            if (!IsCompoundFile(inputStream))
                return false;
            var fileSystem = new POIFSFileSystem(inputStream);
            return fileSystem.Root.HasEntry(EncryptedPackageStream) && fileSystem.Root.HasEntry(EncryptionInfoStream);
        }

        protected override bool DecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile)
        {
            if (!TryDecryptPackage(inputFile, inputBuffer, password, out var package))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            File.WriteAllBytes(outputFile, package);
            return true;
        }

        protected override bool DecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer)
        {
            return TryDecryptPackage(inputFile, inputBuffer, password, out outputBuffer);
        }

        /// <summary>
        /// False when the input is not a protected package or the password does not verify.
        /// </summary>
        protected static bool TryDecryptPackage(string inputFile, byte[] inputBuffer, string password, out byte[] package)
        {
            package = null;
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                if (!IsCompoundFile(stream))
                    return false;
                var fileSystem = new POIFSFileSystem(stream);
                if (!fileSystem.Root.HasEntry(EncryptedPackageStream))
                    return false;

                var decryptor = Decryptor.GetInstance(new EncryptionInfo(fileSystem));
                if (!decryptor.VerifyPassword(password ?? string.Empty))
                    return false;

                using (var dataStream = decryptor.GetDataStream(fileSystem))
                using (var output = new MemoryStream())
                {
                    dataStream.CopyTo(output);
                    package = output.ToArray();
                }
                return true;
            }
        }

        /// <summary>
        /// Checks the compound-file signature and rewinds the stream.
        /// </summary>
        protected static bool IsCompoundFile(Stream stream)
        {
            var start = stream.Position;
            var header = new byte[8];
            int read = stream.Read(header, 0, header.Length);
            stream.Position = start;
            return read == 8 && header[0] == 0xD0 && header[1] == 0xCF && header[2] == 0x11 && header[3] == 0xE0
                   && header[4] == 0xA1 && header[5] == 0xB1 && header[6] == 0x1A && header[7] == 0xE1;
        }
    }

    public class ExcelOpenXmlDecryptor : OpenXmlDecryptor
    {
    }
}
