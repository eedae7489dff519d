using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NPOI.POIFS.FileSystem;

namespace IXVARO.Dps.Tests
{
    /// <summary>
    /// Writes a password-protected Office Open XML file: the package encrypted the "agile" way of
    /// MS-OFFCRYPTO (SHA-1, AES-128, one spin) inside a compound file, as Office 2010+ saves it.
    /// </summary>
    internal static class OfficeEncryption
    {
        public static byte[] Encrypt(byte[] package, string password)
        {
            byte[] Sha(params byte[][] parts) { using (var sha = SHA1.Create()) return sha.ComputeHash(parts.SelectMany(p => p).ToArray()); }
            byte[] Fit(byte[] b, int n) => b.Concat(Enumerable.Repeat((byte)0x36, n)).Take(n).ToArray();
            byte[] Aes(byte[] key, byte[] iv, byte[] data)
            {
                using (var aes = System.Security.Cryptography.Aes.Create())
                {
                    aes.Padding = PaddingMode.None;
                    data = data.Concat(new byte[(16 - data.Length % 16) % 16]).ToArray();
                    return aes.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
                }
            }
            string B64(byte[] b) => Convert.ToBase64String(b);

            byte[] keySalt = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(), dataSalt = Enumerable.Reverse(keySalt).ToArray(), secret = Sha(keySalt).Take(16).ToArray();
            var hash = Sha(BitConverter.GetBytes(0), Sha(keySalt, Encoding.Unicode.GetBytes(password)));
            byte[] Key(params byte[] block) => Fit(Sha(hash, block), 16);

            var encryptedPackage = new MemoryStream();
            encryptedPackage.Write(BitConverter.GetBytes((long)package.Length), 0, 8);
            for (int offset = 0, segment = 0; offset < package.Length; offset += 4096, segment++)
            {
                var cipher = Aes(secret, Fit(Sha(dataSalt, BitConverter.GetBytes(segment)), 16), package.Skip(offset).Take(4096).ToArray());
                encryptedPackage.Write(cipher, 0, cipher.Length);
            }

            const string algorithm = "saltSize=\"16\" blockSize=\"16\" keyBits=\"128\" hashSize=\"20\" cipherAlgorithm=\"AES\" cipherChaining=\"ChainingModeCBC\" hashAlgorithm=\"SHA1\"";
            var xml = "<encryption xmlns=\"http://schemas.microsoft.com/office/2006/encryption\" xmlns:p=\"http://schemas.microsoft.com/office/2006/keyEncryptor/password\">" +
                $"<keyData {algorithm} saltValue=\"{B64(dataSalt)}\"/><dataIntegrity encryptedHmacKey=\"{B64(new byte[32])}\" encryptedHmacValue=\"{B64(new byte[32])}\"/>" +
                $"<keyEncryptors><keyEncryptor uri=\"http://schemas.microsoft.com/office/2006/keyEncryptor/password\"><p:encryptedKey spinCount=\"1\" {algorithm} saltValue=\"{B64(keySalt)}\" " +
                $"encryptedVerifierHashInput=\"{B64(Aes(Key(0xfe, 0xa7, 0xd2, 0x76, 0x3b, 0x4b, 0x9e, 0x79), keySalt, dataSalt))}\" " +
                $"encryptedVerifierHashValue=\"{B64(Aes(Key(0xd7, 0xaa, 0x0f, 0x6d, 0x30, 0x61, 0x34, 0x4e), keySalt, Sha(dataSalt)))}\" " +
                $"encryptedKeyValue=\"{B64(Aes(Key(0x14, 0x6e, 0x0b, 0xe7, 0xab, 0xac, 0xd0, 0xd6), keySalt, secret))}\"/></keyEncryptor></keyEncryptors></encryption>";

            var file = new POIFSFileSystem();
            file.CreateDocument(new MemoryStream(new byte[] { 4, 0, 4, 0, 0x40, 0, 0, 0 }.Concat(Encoding.UTF8.GetBytes(xml)).ToArray()), "EncryptionInfo");
            file.CreateDocument(new MemoryStream(encryptedPackage.ToArray()), "EncryptedPackage");
            var output = new MemoryStream();
            file.WriteFileSystem(output);
            return output.ToArray();
        }
    }
}
