// Stand-in for Chilkat.Crypt2 (Chilkat's .NET Framework library, not served by any registry): the
// symmetric-encryption members its callers use. The stand-in holds no licence: UnlockComponent
// refuses every unlock code, as the real one does for a code it does not know. The cipher work is
// the framework's own AES (CBC, PKCS#7 padding, zero IV unless one is set, as Chilkat's defaults
// are); GenEncodedSecretKey takes the first KeyLength bits of the password's SHA-256 hash, so the
// ciphertext is this stand-in's own and not Chilkat's byte for byte.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Chilkat
{
    public partial class Crypt2
    {
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        private byte[] key = new byte[0];

        public string LastErrorText { get; private set; } = string.Empty;

        public string CryptAlgorithm { get; set; } = "aes";

        public string CipherMode { get; set; } = "cbc";

        public int KeyLength { get; set; } = 128;

        /// <summary>How binary output is written as text and binary input read: "base64" or "hex".</summary>
        public string EncodingMode { get; set; } = "base64";

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: this stand-in holds no licence; the unlock code was refused.";
            return false;
        }

        public string GenEncodedSecretKey(string password, string encoding)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Ansi.GetBytes(password ?? string.Empty));
                return Encode(hash.Take(KeyLength / 8).ToArray(), encoding);
            }
        }

        public void SetEncodedKey(string keyStr, string encoding)
        {
            key = Decode(keyStr, encoding);
        }

        public string EncryptStringENC(string str)
        {
            using (var aes = CreateAes())
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Ansi.GetBytes(str ?? string.Empty);
                return Encode(encryptor.TransformFinalBlock(plain, 0, plain.Length), EncodingMode);
            }
        }

        public string DecryptStringENC(string str)
        {
            using (var aes = CreateAes())
            using (var decryptor = aes.CreateDecryptor())
            {
                var cipher = Decode(str ?? string.Empty, EncodingMode);
                return Ansi.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private Aes CreateAes()
        {
            if (!string.Equals(CryptAlgorithm, "aes", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Crypt2 stand-in: only the aes algorithm is provided.");
            }

            var aes = Aes.Create();
            aes.Mode = string.Equals(CipherMode, "ecb", StringComparison.OrdinalIgnoreCase) ? System.Security.Cryptography.CipherMode.ECB : System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = KeyLength;
            aes.Key = key;
            aes.IV = new byte[16];
            return aes;
        }

        private static string Encode(byte[] data, string encoding)
        {
            return string.Equals(encoding, "hex", StringComparison.OrdinalIgnoreCase)
                ? string.Concat(data.Select(b => b.ToString("X2")))
                : Convert.ToBase64String(data);
        }

        private static byte[] Decode(string text, string encoding)
        {
            if (!string.Equals(encoding, "hex", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.FromBase64String(text);
            }

            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
