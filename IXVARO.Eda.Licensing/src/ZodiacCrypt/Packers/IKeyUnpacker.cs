/*
 * Parses a string into a KeyPack; the counterpart of IKeyPacker.
 */
namespace IXVARO.Eda.Licensing.ZodiacCrypt.Packers
{
    internal interface IKeyUnpacker
    {
        KeyPack UnpackKey(string value);
    }
}
