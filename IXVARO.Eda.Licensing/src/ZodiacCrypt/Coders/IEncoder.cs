/*
 * Maps a string to its encoded form; IDecoder declares the opposite operation.
 */
namespace IXVARO.Eda.Licensing.ZodiacCrypt.Coders
{
    internal interface IEncoder
    {
        string Encode(string str);
    }
}
