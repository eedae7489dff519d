using System.IO;
using Aspose.Cells;
using NPOI.HSSF.Record.Crypto;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Decryption
{
    /// <summary>
    /// Legacy (BIFF) Excel workbooks: protection shows as a FILEPASS record in the workbook
    /// globals, and removing it writes the workbook back without that record. A protected Open XML
    /// workbook met under this decryptor is handed to the package decryption.
    /// </summary>
    public class ExcelDecryptor : OpenXmlDecryptor
    {
        private const ushort BofRecord = 0x0809;
        private const ushort FilePassRecord = 0x002F;
        private static readonly object PasswordLock = new object();

        /// <summary>
        /// The workbook is only ever handed out for an unprotected file that was opened to check
        /// it; this check reads the records directly, so it hands out none.
        /// </summary>
        public bool IsEncrypted(Stream inputStream, out Workbook asposeDoc)
        {
            asposeDoc = null;
            return IsEncryptedWorkbook(inputStream);
        }

        protected override bool IsEncrypted(string inputFile, byte[] inputBuffer)
        {
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                return IsEncryptedWorkbook(stream);
            }
        }

        private static bool IsEncryptedWorkbook(Stream inputStream)
        {
            if (!IsCompoundFile(inputStream))
                return false;
            var root = new POIFSFileSystem(inputStream).Root;
            if (root.HasEntry("EncryptedPackage"))
                return true;
            var streamName = root.HasEntry("Workbook") ? "Workbook" : root.HasEntry("Book") ? "Book" : null;
            if (streamName == null)
                return false;

            using (var reader = new BinaryReader(root.CreateDocumentInputStream(streamName)))
            {
                // FILEPASS follows the globals BOF among the first records, before any sheet data.
                for (int i = 0; i < 32; i++)
                {
                    if (reader.BaseStream.Position + 4 > reader.BaseStream.Length)
                        return false;
                    var id = reader.ReadUInt16();
                    var length = reader.ReadUInt16();
                    if (id == FilePassRecord)
                        return true;
                    if (i > 0 && id == BofRecord)
                        return false;
                    reader.BaseStream.Seek(length, SeekOrigin.Current);
                }
            }
            return false;
        }

        protected override bool DecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile)
        {
            if (!DecryptToBuffer(inputFile, inputBuffer, password, out var outputBuffer))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            File.WriteAllBytes(outputFile, outputBuffer);
            return true;
        }

        protected override bool DecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer)
        {
            if (TryDecryptPackage(inputFile, inputBuffer, password, out outputBuffer))
                return true;

            outputBuffer = null;
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                if (!IsEncryptedWorkbook(stream))
                    return false;
                stream.Position = 0;
                // The reader takes the password from a per-thread setting; it is cleared again
                // before writing so that the copy is written without protection.
                lock (PasswordLock)
                {
                    HSSFWorkbook workbook;
                    Biff8EncryptionKey.CurrentUserPassword = password;
                    try
                    {
                        workbook = new HSSFWorkbook(stream);
                    }
                    catch (NPOI.EncryptedDocumentException)
                    {
                        return false;
                    }
                    finally
                    {
                        Biff8EncryptionKey.CurrentUserPassword = null;
                    }
                    using (var output = new MemoryStream())
                    {
                        workbook.Write(output);
                        outputBuffer = output.ToArray();
                    }
                }
            }
            return true;
        }
    }
}
