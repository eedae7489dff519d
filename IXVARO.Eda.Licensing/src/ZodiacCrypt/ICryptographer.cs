/*
 * Pairs string encryption with the matching decryption, both string to string.
 */
namespace IXVARO.Eda.Licensing.ZodiacCrypt
{
    internal interface ICryptographer
    {
        string Decrypt(string str);
        string Encrypt(string str);
    }
}
