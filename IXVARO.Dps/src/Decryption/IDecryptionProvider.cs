/*
 * Declares what a decryption provider exposes: a default encryption API and a set of candidate
 * passwords.
 */
using System.Collections.Generic;
using IXVARO.Dps.Encryption;

namespace IXVARO.Dps.Decryption
{
    public interface IDecryptionProvider
    {
        EncryptionApis DefaultEncryptionApi { get; set; }

        IEnumerable<string> Passwords { get; set; }
    }
}
