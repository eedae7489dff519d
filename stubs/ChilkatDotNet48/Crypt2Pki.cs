// Part of the stand-in for Chilkat.Crypt2 (Chilkat's .NET Framework library, not served by any
// registry): decryption with CryptAlgorithm "pki", i.e. of PKCS#7 enveloped data, by the
// framework's EnvelopedCms with the certificates and private keys in the current user's and the
// machine's stores. Without a matching private key (as on a machine holding none) the decryption
// fails: DecryptBytes gives an empty array, CkDecryptFile false, with the reason in LastErrorText.
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;

namespace Chilkat
{
    public partial class Crypt2
    {
        public byte[] DecryptBytes(byte[] inData)
        {
            try
            {
                return DecryptPki(inData);
            }
            catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException || ex is NotSupportedException)
            {
                LastErrorText = "DecryptBytes: " + ex.Message;
                return new byte[0];
            }
        }

        public bool CkDecryptFile(string srcFile, string destFile)
        {
            try
            {
                File.WriteAllBytes(destFile, DecryptPki(File.ReadAllBytes(srcFile)));
                return true;
            }
            catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException || ex is NotSupportedException || ex is IOException)
            {
                LastErrorText = "CkDecryptFile: " + ex.Message;
                return false;
            }
        }

        private byte[] DecryptPki(byte[] inData)
        {
            if (!string.Equals(CryptAlgorithm, "pki", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only CryptAlgorithm \"pki\" decrypts here.");
            LastErrorText = string.Empty;
            var envelope = new EnvelopedCms();
            envelope.Decode(inData);
            envelope.Decrypt();
            return envelope.ContentInfo.Content;
        }
    }
}
