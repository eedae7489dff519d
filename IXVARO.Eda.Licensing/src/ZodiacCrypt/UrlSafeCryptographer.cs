using System;

namespace IXVARO.Eda.Licensing.ZodiacCrypt
{
    /// <summary>
    ///     The main cryptography class for the Zodiac key bean.
    /// </summary>
    internal class UrlSafeCryptographer : ICryptographer
    {
        private readonly ICryptographer _cryptographer;

        /// <summary>
        ///     Default constructor
        /// </summary>
        public UrlSafeCryptographer(ICryptographer cryptographer)
        {
            if (cryptographer == null)
            {
                throw new ArgumentNullException("cryptographer");
            }

            _cryptographer = cryptographer;
        }

        /// <summary>
        ///     Encodes a standard string using the Zodiac algorithm.
        /// </summary>
        /// <param name="str">The string to be encoded.</param>
        /// <returns>The encoded string.</returns>
        public string Encrypt(string str)
        {
            // Swaps = & \ and space for ( ) * $. None of the replacement characters is in
            // ZodiacKeyConfig.ValidCharacters, so text drawn from that alphabet maps back exactly.
            return _cryptographer.Encrypt(str)
                                 .Replace("=", "(")
                                 .Replace("&", ")")
                                 .Replace("\\", "*")
                                 .Replace(" ", "$");
        }

        /// <summary>
        ///     Decodes a standard string using a the Zodiacc algorithm.
        /// </summary>
        /// <param name="str">The string to be decoded.</param>
        /// <returns>The decoded string.</returns>
        public string Decrypt(string str)
        {
            // Must undo exactly the four swaps made in Encrypt; a swap added on only one side
            // breaks round trips.
            str = str.Replace("(", "=")
                     .Replace(")", "&")
                     .Replace("*", "\\")
                     .Replace("$", " ");
            return _cryptographer.Decrypt(str);
        }
    }
}
