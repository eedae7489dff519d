/*
 * Pairs a Zodiac key with the content it encodes.
 */
namespace IXVARO.Eda.Licensing.ZodiacCrypt.Packers
{
    internal class KeyPack
    {
        public string Content { get; set; }

        public string Key { get; set; }
    }
}
