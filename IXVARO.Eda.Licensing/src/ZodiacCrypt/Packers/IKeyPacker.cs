/*
 * Serializes a KeyPack into a single string; IKeyUnpacker declares the reverse.
 */
namespace IXVARO.Eda.Licensing.ZodiacCrypt.Packers
{
    internal interface IKeyPacker
    {
        string Pack(KeyPack keyPack);
    }
}
