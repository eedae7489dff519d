/*
 * Extends IEncryptor with string protect and unprotect calls, plus ProtectUsingLegacyIxvaro as a
 * second protect variant.
 */
using System.Security.Cryptography;
using VELMELIA.GenUtils.Encryption;

namespace IXVARO.Eda.Util
{
    public interface IPassProtector : IEncryptor
    {
        string Unprotect(string encryptedText);
        string Protect(string plainText);
        string ProtectUsingLegacyIxvaro(string plainText);
    }
}
