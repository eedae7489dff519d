using System.Collections.Generic;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Generators
{
    /// <summary>
    /// Generates a decoder ring from a key.
    /// </summary>
    internal interface IDecoderRingGenerator
    {
        /// <summary>
        /// Builds a character-to-character map from the given key.
        /// </summary>
        IDictionary<char, char> Generate(string key);
    }
}
