using System;
using System.Security.Cryptography;
using System.Text;

namespace BriviTec
{
    /// <summary>
    /// Hashes a text (the login password) before it is sent to the upload service: the UTF-8 bytes,
    /// hashed, as uppercase hex with no separators, the form the review login also sends.
    /// </summary>
    public static class clsHash
    {
        public enum HashType
        {
            sha256
        }

        public static string GetHash(string text, HashType hashType)
        {
            switch (hashType)
            {
                case HashType.sha256:
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(hashType));
            }
        }
    }
}
