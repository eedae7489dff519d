using IXVARO.Eda.Licensing.ZodiacCrypt.Config;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Generators
{
    /// <summary>
    ///     Generates the decode ring for the input key.
    /// </summary>
    internal partial class DecoderRingGenerator : IDecoderRingGenerator
    {
        private readonly IKeyConfig _keyConfig;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="keyConfig">The Zodiac specific key configuration.</param>
        public DecoderRingGenerator(IKeyConfig keyConfig)
        {
            // Receives the same ZodiacKeyConfig instance that CryptographerFactory gives the key
            // generator and unpacker.
            _keyConfig = keyConfig;
        }
    }
}
