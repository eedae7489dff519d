using System;
using VELMELIA.Logging;

namespace IXVARO.Dps.Decryption
{
    /// <summary>
    /// Base of the format decryptors: the public file and buffer overloads funnel into one
    /// protected method per operation, taking a file name, a buffer, or both (a buffer wins and the
    /// name then only names it). The Try methods turn any failure into false; IsEncrypted lets a
    /// failure through to the caller.
    /// </summary>
    public abstract class DecryptionFormatBase : IDecryptionFormat
    {
        protected abstract bool IsEncrypted(string inputFile, byte[] inputBuffer);

        protected abstract bool DecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile);

        protected abstract bool DecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer);

        public bool IsEncrypted(string inputFile)
        {
            return IsEncrypted(inputFile, null);
        }

        public bool IsEncrypted(byte[] inputBuffer)
        {
            return IsEncrypted(null, inputBuffer);
        }

        public bool TryDecryptToFile(string inputFile, string password, string outputFile)
        {
            return TryDecryptToFile(inputFile, null, password, outputFile);
        }

        public bool TryDecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile)
        {
            try
            {
                return DecryptToFile(inputFile, inputBuffer, password, outputFile);
            }
            catch (Exception ex)
            {
                Log.Warning($"{GetType().Name}: decryption of [{inputFile}] failed: {ex.Message}");
                return false;
            }
        }

        public bool TryDecryptToBuffer(string inputFile, string password, out byte[] outputBuffer)
        {
            return TryDecryptToBuffer(inputFile, null, password, out outputBuffer);
        }

        public bool TryDecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer)
        {
            try
            {
                return DecryptToBuffer(inputFile, inputBuffer, password, out outputBuffer);
            }
            catch (Exception ex)
            {
                Log.Warning($"{GetType().Name}: decryption of [{inputFile}] failed: {ex.Message}");
                outputBuffer = null;
                return false;
            }
        }
    }
}
