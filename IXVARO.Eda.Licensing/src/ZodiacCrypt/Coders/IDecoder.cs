/*
 * The counterpart of IEncoder: maps an encoded string to its decoded form.
 */
namespace IXVARO.Eda.Licensing.ZodiacCrypt.Coders
{
    internal interface IDecoder
    {
        string Decode(string str);
    }
}
