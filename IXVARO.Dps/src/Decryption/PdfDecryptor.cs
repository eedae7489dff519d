using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Decryption
{
    /// <summary>
    /// PDF files: the reader opens the file with the password given, and the copy written back
    /// carries no encryption dictionary.
    /// </summary>
    public class PdfDecryptor : DecryptionFormatBase
    {
        protected override bool IsEncrypted(string inputFile, byte[] inputBuffer)
        {
            try
            {
                // As in the base class, a buffer wins over the file name.
                var reader = inputBuffer != null ? new PdfReader(inputBuffer) : new PdfReader(inputFile);
                try
                {
                    // A file with only an owner password opens without one, yet is still reported
                    // as encrypted here.
                    return reader.IsEncrypted();
                }
                finally
                {
                    reader.Close();
                }
            }
            catch (iTextSharp.text.exceptions.BadPasswordException)
            {
                return true;
            }
            catch (BadPasswordException)
            {
                // Only a file with a user password refuses to open without one.
                return true;
            }
        }

        protected override bool DecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            // FileMode.Create truncates an output left by an earlier attempt.
            using (var output = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite))
            {
                if (Decrypt(inputFile, inputBuffer, password, output))
                    return true;
            }
            // After a rejected password nothing is left at outputFile.
            File.Delete(outputFile);
            return false;
        }

        protected override bool DecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer)
        {
            outputBuffer = null;
            using (var output = new MemoryStream())
            {
                if (!Decrypt(inputFile, inputBuffer, password, output))
                    return false;
                outputBuffer = output.ToArray();
                return true;
            }
        }

        private static bool Decrypt(string inputFile, byte[] inputBuffer, string password, Stream output)
        {
            PdfReader reader;
            try
            {
                // A null password is sent as empty bytes. The password is encoded as UTF-8 before
                // the reader sees it.
                var passwordBytes = Encoding.UTF8.GetBytes(password ?? string.Empty);
                reader = inputBuffer != null ? new PdfReader(inputBuffer, passwordBytes) : new PdfReader(inputFile, passwordBytes);
            }
            catch (iTextSharp.text.exceptions.BadPasswordException)
            {
                return false;
            }
            catch (BadPasswordException)
            {
                return false;
            }

            try
            {
                // The stamper writes the copy through output when it is closed.
                var stamper = new PdfStamper(reader, output);
                stamper.Close();
                return true;
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
