/*
 * Handles Open XML Word files by delegating to a WordDecryptor. Each decrypt call first checks
 * that the library recognises the input and returns false without trying to decrypt if it does
 * not. Otherwise it picks the path-only or the buffer overload by whether a buffer was supplied.
 */
namespace IXVARO.Dps.Decryption
{
    public class WordOpenXmlDecryptor : OpenXmlDecryptor
    {
        private readonly WordDecryptor _word = new WordDecryptor();

        protected override bool DecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile)
        {
            var success = false;
            if (_word.IsSupportedType(inputFile, inputBuffer))
            {
                success = inputBuffer == null
                    ? _word.TryDecryptToFile(inputFile, password, outputFile)
                    : _word.TryDecryptToFile(inputFile, inputBuffer, password, outputFile);
            }

            return success;
        }

        protected override bool DecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer)
        {
            outputBuffer = null;
            var success = false;
            // When the type check fails, outputBuffer stays null and false is returned.
            if (_word.IsSupportedType(inputFile, inputBuffer))
            {
                success = inputBuffer == null
                    ? _word.TryDecryptToBuffer(inputFile, password, out outputBuffer)
                    : _word.TryDecryptToBuffer(inputFile, inputBuffer, password, out outputBuffer);
            }

            return success;
        }
    }
}
