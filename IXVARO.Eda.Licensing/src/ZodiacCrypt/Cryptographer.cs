using System;
using IXVARO.Eda.Licensing.ZodiacCrypt.Coders;

namespace IXVARO.Eda.Licensing.ZodiacCrypt
{
    /// <summary>
    ///     The main cryptography class for the Zodiac key bean.
    /// </summary>
    internal class Cryptographer : ICryptographer
    {
        private readonly IDecoder _decoder;
        private readonly IEncoder _encoder;

        /// <summary>
        /// Both collaborators are required. Encrypt and Decrypt only delegate, so a round trip
        /// works only if the encoder and decoder share the key config and ring generation.
        /// </summary>
        public Cryptographer(IDecoder decoder, IEncoder encoder)
        {
            if (decoder == null)
            {
                throw new ArgumentNullException("decoder");
            }

            if (encoder == null)
            {
                throw new ArgumentNullException("encoder");
            }

            _decoder = decoder;
            _encoder = encoder;
        }

        /// <summary>
        ///     Encodes a standard string using the Zodiac algorithm.
        /// </summary>
        /// <param name="str">The string to be encoded.</param>
        /// <returns>The encoded string.</returns>
        public string Encrypt(string str)
        {
            // This output is not URL-safe on its own; CryptographerFactory wraps it in
            // UrlSafeCryptographer.
            return _encoder.Encode(str);
        }

        /// <summary>
        ///     Decodes a standard string using a the Zodiacc algorithm.
        /// </summary>
        /// <param name="str">The string to be decoded.</param>
        /// <returns>The decoded string.</returns>
        public string Decrypt(string str)
        {
            return _decoder.Decode(str);
        }
    }
}
