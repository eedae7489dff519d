using System;
using System.Linq;
using IXVARO.Eda.Licensing.ZodiacCrypt.Packers;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Coders
{
    /// <summary>
    ///     Implements the IEncoder interface to perform encoding using the Zodiac algorithm.
    /// </summary>
    internal class ZodiacEncoder : IEncoder
    {
        private readonly Generators.IDecoderRingGenerator _decoderRingGenerator;
        private readonly Generators.IKeyGenerator _keyGenerator;
        private readonly IKeyPacker _keyPacker;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="keyPacker">The IKeyPacker used to pack the keys.</param>
        /// <param name="keyGenerator">The IKeyGenerator used to generate new keys, and assemble key packs.</param>
        /// <param name="decoderRingGenerator">
        ///     The IDecoderRingGenerator used to generate the decode ring to use while encoding.
        /// </param>
        public ZodiacEncoder(IKeyPacker keyPacker, Generators.IKeyGenerator keyGenerator,
                             Generators.IDecoderRingGenerator decoderRingGenerator)
        {
            if (keyPacker == null)
            {
                throw new ArgumentNullException("keyPacker");
            }

            if (keyGenerator == null)
            {
                throw new ArgumentNullException("keyGenerator");
            }

            if (decoderRingGenerator == null)
            {
                throw new ArgumentNullException("decoderRingGenerator");
            }

            _keyPacker = keyPacker;
            _keyGenerator = keyGenerator;
            _decoderRingGenerator = decoderRingGenerator;
        }

        /// <summary>
        ///     Encodes a Zodiac string.
        /// </summary>
        /// <param name="str">The string to be encoded.</param>
        /// <returns>The encoded string.</returns>
        public string Encode(string str)
        {
            // A new random key is made on every call, so encoding the same text twice gives
            // different output.
            string key = _keyGenerator.GenerateKey();
            // We flip the decode ring to use the generated key to encode the string
            System.Collections.Generic.IDictionary<char, char> ring =
                _decoderRingGenerator.Generate(key).ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
            // Every character of str must be a value in the decode ring, and ring values must be
            // distinct for the flip to succeed. Example: if the ring maps 'x' to 'a', the flipped
            // ring maps 'a' to 'x', so 'a' encodes as 'x'.
            string content = str.ToCharArray().Aggregate(string.Empty, (current, c) => current + ring[c]);
            // The key travels with the content so the decoder can rebuild the same ring.
            return _keyPacker.Pack(new KeyPack {Key = key, Content = content});
        }
    }
}
