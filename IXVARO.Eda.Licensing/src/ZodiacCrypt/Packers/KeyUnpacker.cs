/*
 * Reverses KeyPacker using the configured KeyLength. The first and last half-key runs of
 * characters are swapped back and joined as the key, and the text between them is the content.
 */
using System;
using IXVARO.Eda.Licensing.ZodiacCrypt.Config;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Packers
{
    internal class KeyUnpacker : IKeyUnpacker
    {
        private readonly IKeyConfig _keyConfig;

        public KeyUnpacker(IKeyConfig keyConfig)
        {
            if (keyConfig == null)
            {
                throw new ArgumentNullException("keyConfig");
            }

            _keyConfig = keyConfig;
        }

        public KeyPack UnpackKey(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // With KeyLength 4, CDxyAB gives the key AB plus CD, which is ABCD, and the content
            // xy. A value shorter than KeyLength makes Substring throw
            // ArgumentOutOfRangeException.
            string key = value.Substring(value.Length - _keyConfig.KeyLength / 2)

                         + value.Substring(0, _keyConfig.KeyLength / 2);

            string content = value.Substring(_keyConfig.KeyLength / 2,
                                             value.Length - _keyConfig.KeyLength);

            return new KeyPack {Key = key, Content = content};
        }
    }
}
