/*
 * Wires the Zodiac pipeline. One ZodiacKeyConfig is shared by the unpacker, the key generator and
 * both ring generators. The decoder and encoder are joined in a Cryptographer, and
 * UrlSafeCryptographer wraps it to swap characters after encoding and before decoding.
 */
using IXVARO.Eda.Licensing.ZodiacCrypt.Coders;
using IXVARO.Eda.Licensing.ZodiacCrypt.Config;
using IXVARO.Eda.Licensing.ZodiacCrypt.Generators;
using IXVARO.Eda.Licensing.ZodiacCrypt.Packers;

namespace IXVARO.Eda.Licensing.ZodiacCrypt
{
    internal class CryptographerFactory
    {
        public static ICryptographer Create()
        {
            var configuration = new ZodiacKeyConfig();

            var decoder = new ZodiacDecoder(new KeyUnpacker(configuration), new DecoderRingGenerator(configuration));

            var encoder = new ZodiacEncoder(new KeyPacker(), new KeyGenerator(configuration), new DecoderRingGenerator(configuration));

            return new UrlSafeCryptographer(new Cryptographer(decoder, encoder));
        }
    }
}
