using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VELMELIA.GenUtils.Encryption
{
    /// <summary>
    /// AES-256 (CBC) over UTF-8 text; the stored text is Base64 of a fresh IV followed by the
    /// cipher bytes. The key is left blank, as in the other AES encryptors of the product.
    /// </summary>
    public class AesEncryptor : IEncryptor
    {
        private static readonly byte[] Key = new byte[32];

        private const int IvLength = 16;

        public string Decrypt(string textToDecrypt)
        {
            if (string.IsNullOrEmpty(textToDecrypt))
            {
                return string.Empty;
            }

            var data = Convert.FromBase64String(textToDecrypt);
            using (var aes = Aes.Create())
            {
                var iv = new byte[IvLength];
                // The first 16 bytes are the IV that Encrypt wrote. Data shorter than that makes
                // Array.Copy throw.
                Array.Copy(data, iv, IvLength);
                using (var decryptor = aes.CreateDecryptor(Key, iv))
                {
                    // Only the bytes after the IV are decrypted. For example, 48 bytes give 32
                    // cipher bytes, which is two AES blocks.
                    var plain = decryptor.TransformFinalBlock(data, IvLength, data.Length - IvLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        public string Encrypt(string textToEncrypt)
        {
            if (string.IsNullOrEmpty(textToEncrypt))
            {
                return string.Empty;
            }

            using (var aes = Aes.Create())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor(Key, aes.IV))
                using (var output = new MemoryStream())
                {
                    // The IV goes first so Decrypt can read it back. For "abc" the output is 16 IV
                    // bytes plus 16 padded cipher bytes, so 32 bytes or 44 Base64 characters.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    var plain = Encoding.UTF8.GetBytes(textToEncrypt);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }
}
