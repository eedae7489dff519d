/*
 * Wraps a 20-byte SHA-1 digest and gives it value equality, a hash code and a Base64 text form.
 * The digest is either computed from a string's UTF-8 bytes or taken as given.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    ///     Represents a hash that has been computed by the SHA1 algorithm.
    /// </summary>
    public class Sha1Hash
    {
        internal readonly byte[] Data;

        internal Sha1Hash(string text) : this(GenerateSha1Hash(text))
        {
        }

        internal Sha1Hash(byte[] data)
        {
            // Twenty bytes is the SHA-1 digest size, so the text constructor always passes this
            // check.
            if (data.Length != 20)
            {
                throw new ArgumentException("data");
            }
            Data = data;
        }

        private static byte[] GenerateSha1Hash(string text)
        {
            using (var sha1 = new SHA1Managed())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }
        
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The exact type comparison means an instance of a subclass never equals a Sha1Hash,
            // even when the bytes match.
            return obj.GetType() == typeof (Sha1Hash) && Equals((Sha1Hash) obj);
        }

        /// <inheritdoc />
        public bool Equals(Sha1Hash hash)
        {
            return Data.SequenceEqual(hash.Data);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses the first four digest bytes, so equal data always gives equal codes, as Equals
            // requires.
            return BitConverter.ToInt32(Data, 0);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Base64 of 20 bytes is a 28-character string.
            return Convert.ToBase64String(Data);
        }
    }
}
