namespace IXVARO.Dps.Decryption
{
    /// <summary>
    /// Decryption for one document format; the Try methods report failure by returning false rather
    /// than throwing.
    /// </summary>
    public interface IDecryptionFormat
    {
        /// <summary>
        /// Returns true if the file is encrypted, false if not
        /// If the method fails, system throws an exception that should be caught and swallowed by the calling class.
        /// </summary>
        bool IsEncrypted(string inputFile);

        /// <summary>
        /// Returns true if the file is encrypted, false if not
        /// </summary>
        bool IsEncrypted(byte[] inputBuffer);

        /// <summary>
        /// Returns true if the file has been decrypted and saved to the output file, false if not
        /// </summary>
        bool TryDecryptToFile(string inputFile, string password, string outputFile);

        /// <summary>
        /// Returns true if the file has been decrypted and saved to the output file, false if not
        /// </summary>
        bool TryDecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile);

        /// <summary>
        /// Returns true if the file has been decrypted and saved to the output buffer, false if not
        /// </summary>
        bool TryDecryptToBuffer(string inputFile, string password, out byte[] outputBuffer);

        /// <summary>
        /// Returns true if the file has been decrypted and saved to the output buffer, false if not
        /// </summary>
        bool TryDecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer);
    }
}
