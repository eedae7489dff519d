using System;
using System.Linq;
using IXVARO.Eda.Licensing.ZodiacCrypt.Generators;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Coders
{
    /// <summary>
    ///     Implements the IDecoder interface to perform decoding using the Zodiac algorithm.
    /// </summary>
    internal class ZodiacDecoder : IDecoder
    {
        private readonly IDecoderRingGenerator _decoderRingGenerator;
        private readonly Packers.IKeyUnpacker _keyUnpacker;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="keyUnpacker">The IKeyUnpacker used to unpack the keys.</param>
        /// <param name="decoderRingGenerator">The IDecoderRingGenerator used to generate the decode rings.</param>
        public ZodiacDecoder(Packers.IKeyUnpacker keyUnpacker, IDecoderRingGenerator decoderRingGenerator)
        {
            if (keyUnpacker == null)
            {
                throw new ArgumentNullException("keyUnpacker");
            }

            if (decoderRingGenerator == null)
            {
                throw new ArgumentNullException("decoderRingGenerator");
            }

            _keyUnpacker = keyUnpacker;
            _decoderRingGenerator = decoderRingGenerator;
        }

        /// <summary>
        ///     Decodes a Zodiac string.
        /// </summary>
        /// <param name="str">The string to be decoded.</param>
        /// <returns>The decoded string.</returns>
        public string Decode(string str)
        {
            // Splits the packed string back into the key and the coded content.
            Packers.KeyPack keyPack = _keyUnpacker.UnpackKey(str);
            var ring = _decoderRingGenerator.Generate(keyPack.Key);
            // Each content character is looked up in the ring built from that key, so the ring
            // must contain every content character. Empty content yields an empty string.
            return keyPack.Content.ToCharArray().Aggregate(string.Empty, (current, c) => current + ring[c]);
        }
    }
}
