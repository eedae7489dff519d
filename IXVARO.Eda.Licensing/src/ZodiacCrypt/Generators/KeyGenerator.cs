/*
 * Produces random Zodiac keys of KeyLength distinct characters, drawn from the configured valid
 * set with a cryptographic random source. GenerateKey keeps drawing indices and skips repeats, so
 * it returns only after collecting KeyLength different characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using IXVARO.Eda.Licensing.ZodiacCrypt.Config;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Generators
{
    /// <summary>
    ///     Generates keys for the Zodiac algorithm.
    /// </summary>
    internal class KeyGenerator : IKeyGenerator
    {
        private readonly IKeyConfig _keyConfig;
        private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="keyConfig">The key configuration for the Zodiac algorithm.</param>
        public KeyGenerator(IKeyConfig keyConfig)
        {
            if (keyConfig == null)
            {
                throw new ArgumentNullException("keyConfig");
            }

            _keyConfig = keyConfig;
        }

        /// <summary>
        ///     Generates a new key for the Zodiac algorithm.
        /// </summary>
        /// <returns>The new key.</returns>
        public string GenerateKey()
        {
            var key = new List<char>(_keyConfig.KeyLength);

            do

            {
                // The loop can finish only if the valid set offers at least KeyLength selectable
                // characters. ZodiacKeyConfig's set is far larger than its key length of 16.
                var nextIndex = NextIndex(_keyConfig.ValidCharacters.Count() - 1);

                char nextChar = _keyConfig.ValidCharacters.ElementAt(nextIndex);

                // Duplicate draws are dropped and drawn again on the next pass, so the number of
                // iterations varies from key to key.
                if (key.Contains(nextChar) == false)
                {
                    key.Add(nextChar);
                }
            } while (key.Count < _keyConfig.KeyLength);

            return new string(key.ToArray());
        }

        private int NextIndex(int maxValue)
        {
            // A set of one or zero characters makes maxValue 0 or negative, so index 0 is returned
            // without using the random source.
            if (maxValue <= 0)
            {
                return 0;
            }

            var bytes = new byte[4];
            _random.GetBytes(bytes);
            // Four random bytes form an unsigned 32-bit value that is reduced modulo maxValue. For
            // example, a value of 1000 with maxValue 70 gives index 20.
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
        }
    }
}
