using System;

namespace IXVARO.RarUtils
{
    /// <summary>The archive's headers are encrypted and no known password opens them.</summary>
    public class EncryptedArchiveException : Exception
    {
        public EncryptedArchiveException(string message) : base(message)
        {
        }
    }

    /// <summary>A file in the archive is encrypted and no known password decrypts it.</summary>
    public class EncryptedFileException : Exception
    {
        public EncryptedFileException(string message) : base(message)
        {
        }
    }
}
