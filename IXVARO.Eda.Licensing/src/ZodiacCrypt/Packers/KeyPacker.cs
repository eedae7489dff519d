/*
 * Packs a key and its content into one string: the key's second half, then the content, then the
 * key's first half. For example, key ABCD and content xy give CDxyAB.
 */
using System;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Packers
{
    internal class KeyPacker : IKeyPacker
    {
        public string Pack(KeyPack keyPack)
        {
            if (keyPack == null)
            {
                throw new ArgumentNullException("keyPack");
            }

            return keyPack.Key.Substring(keyPack.Key.Length / 2, keyPack.Key.Length / 2)

                   + keyPack.Content

                   + keyPack.Key.Substring(0, keyPack.Key.Length / 2);
        }
    }
}
