/*
 * Hashes text by UTF-8 encoding it and running the chosen algorithm, then returns the digest as
 * uppercase hex without separators.
 */
using System.Text;
using System.Security.Cryptography;

namespace DiscoveryPortal.DalveVan.Util;

internal sealed class HashHelper
{
    /// <summary>Specifies the hash algorithm type for performing a hash operation.</summary>
    public enum HashType
    {
        MD5,
        SHA1,
        SHA256,
        SHA512
    }

    /// <summary>
    /// An enum value outside the four members, such as a cast integer, throws
    /// InvalidOperationException.
    /// </summary>
    public static string GetHash(string text, HashType hashType)
    {
        switch (hashType)
        {
            //Calculate MD5 hash
            case HashType.MD5: return GetMD5(text);

            //Calculate SHA1 hash
            case HashType.SHA1: return GetSHA1(text);

            //Calculate SHA256 hash
            case HashType.SHA256: return GetSHA256(text);

            //Calculate SHA512 hash
            case HashType.SHA512: return GetSHA512(text);

            default: throw new InvalidOperationException("Invalid Hash Type");
        }
    }

    /// <summary>
    /// BitConverter gives pairs like "0A-1B"; dropping the dashes leaves "0A1B", so an MD5 result
    /// is 32 characters and SHA256 is 64.
    /// </summary>
    private static string GetHash(string text, HashAlgorithm algorithm)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        var hash = algorithm.ComputeHash(bytes);
        return BitConverter.ToString(hash).Replace("-", string.Empty);
    }

    /// <summary>
    /// Each helper creates and disposes its own algorithm instance per call, so no hashing state is
    /// shared between calls.
    /// </summary>
    private static string GetMD5(string text)
    {
        using (var md5 = new MD5CryptoServiceProvider())
        {
            return GetHash(text, md5);
        }
    }

    private static string GetSHA1(string text)
    {
        using (var sha1 = SHA1.Create())
        {
            return GetHash(text, sha1);
        }
    }

    private static string GetSHA256(string text)
    {
        using (var sha256 = SHA256.Create())
        {
            return GetHash(text, sha256);
        }
    }

    private static string GetSHA512(string text)
    {
        using (var sha512 = SHA512.Create())
        {
            return GetHash(text, sha512);
        }
    }
}
