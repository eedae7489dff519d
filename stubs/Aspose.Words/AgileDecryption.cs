// Part of the stand-in for Aspose.Words (paid, not served): decryption of a password-protected OOXML
// package (MS-OFFCRYPTO "agile" encryption, as Office 2010 and later write it): the password key
// is derived by the spun hash of the keyEncryptor, checked against the verifier, and unlocks the
// package key, which decrypts EncryptedPackage in 4096-byte segments (AES-CBC). The OLE streams are
// read by the served NPOI; older "standard" encryption is handed to NPOI's own decryptor.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NPOI.POIFS.FileSystem;

namespace Aspose.Words
{
    internal static class AgileDecryption
    {
        private static readonly XNamespace Enc = "http://schemas.microsoft.com/office/2006/encryption";
        private static readonly XNamespace Pwd = "http://schemas.microsoft.com/office/2006/keyEncryptor/password";
        private static readonly byte[] VerifierInputBlock = { 0xfe, 0xa7, 0xd2, 0x76, 0x3b, 0x4b, 0x9e, 0x79 };
        private static readonly byte[] VerifierValueBlock = { 0xd7, 0xaa, 0x0f, 0x6d, 0x30, 0x61, 0x34, 0x4e };
        private static readonly byte[] KeyValueBlock = { 0x14, 0x6e, 0x0b, 0xe7, 0xab, 0xac, 0xd0, 0xd6 };

        /// <summary>The decrypted package, or null when the password is wrong.</summary>
        public static byte[] Decrypt(byte[] oleFile, string password)
        {
            var fs = new POIFSFileSystem(new MemoryStream(oleFile));
            byte[] info = ReadStream(fs, "EncryptionInfo");
            if (BitConverter.ToUInt16(info, 0) != 4 || BitConverter.ToUInt16(info, 2) != 4)
                return DecryptWithNpoi(fs, password);

            var xml = XDocument.Parse(Encoding.UTF8.GetString(info, 8, info.Length - 8));
            var keyData = xml.Root.Element(Enc + "keyData");
            var encryptedKey = xml.Root.Descendants(Pwd + "encryptedKey").First();

            int spinCount = (int)encryptedKey.Attribute("spinCount");
            int keyBytes = (int)encryptedKey.Attribute("keyBits") / 8;
            int blockSize = (int)encryptedKey.Attribute("blockSize");
            int saltSize = (int)encryptedKey.Attribute("saltSize");
            int hashSize = (int)encryptedKey.Attribute("hashSize");
            byte[] keySalt = B64(encryptedKey, "saltValue");
            Func<byte[], byte[]> hash = Hasher((string)encryptedKey.Attribute("hashAlgorithm"));

            byte[] h = hash(keySalt.Concat(Encoding.Unicode.GetBytes(password ?? string.Empty)).ToArray());
            for (int i = 0; i < spinCount; i++)
                h = hash(BitConverter.GetBytes(i).Concat(h).ToArray());

            byte[] Key(byte[] block) => Fit(hash(h.Concat(block).ToArray()), keyBytes, 0x36);
            byte[] iv = Fit(keySalt, blockSize, 0x36);
            byte[] verifierInput = Aes(Key(VerifierInputBlock), iv, B64(encryptedKey, "encryptedVerifierHashInput")).Take(saltSize).ToArray();
            byte[] verifierHash = Aes(Key(VerifierValueBlock), iv, B64(encryptedKey, "encryptedVerifierHashValue")).Take(hashSize).ToArray();
            if (!hash(verifierInput).Take(hashSize).SequenceEqual(verifierHash))
                return null;
            byte[] secretKey = Aes(Key(KeyValueBlock), iv, B64(encryptedKey, "encryptedKeyValue")).Take(keyBytes).ToArray();

            byte[] dataSalt = B64(keyData, "saltValue");
            int dataBlockSize = (int)keyData.Attribute("blockSize");
            Func<byte[], byte[]> dataHash = Hasher((string)keyData.Attribute("hashAlgorithm"));
            byte[] package = ReadStream(fs, "EncryptedPackage");
            long size = BitConverter.ToInt64(package, 0);
            var output = new MemoryStream();
            for (int offset = 8, segment = 0; offset < package.Length; offset += 4096, segment++)
            {
                int length = Math.Min(4096, package.Length - offset);
                length -= length % dataBlockSize;
                if (length <= 0) break;
                byte[] segmentIv = Fit(dataHash(dataSalt.Concat(BitConverter.GetBytes(segment)).ToArray()), dataBlockSize, 0x36);
                byte[] plain = Aes(secretKey, segmentIv, package.Skip(offset).Take(length).ToArray());
                output.Write(plain, 0, plain.Length);
            }
            return output.ToArray().Take((int)Math.Min(size, output.Length)).ToArray();
        }

        private static byte[] DecryptWithNpoi(POIFSFileSystem fs, string password)
        {
            var decryptor = NPOI.POIFS.Crypt.Decryptor.GetInstance(new NPOI.POIFS.Crypt.EncryptionInfo(fs));
            if (!decryptor.VerifyPassword(password ?? string.Empty)) return null;
            using (var data = decryptor.GetDataStream(fs))
            using (var output = new MemoryStream())
            {
                var buffer = new byte[81920];
                int n;
                while ((n = data.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, n);
                return output.ToArray();
            }
        }

        private static byte[] ReadStream(POIFSFileSystem fs, string name)
        {
            using (var stream = fs.CreateDocumentInputStream(name))
            using (var output = new MemoryStream())
            {
                var buffer = new byte[81920];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, n);
                return output.ToArray();
            }
        }

        private static byte[] B64(XElement element, string attribute) => Convert.FromBase64String((string)element.Attribute(attribute));

        private static byte[] Fit(byte[] value, int length, byte pad)
        {
            var result = Enumerable.Repeat(pad, length).ToArray();
            Array.Copy(value, result, Math.Min(length, value.Length));
            return result;
        }

        private static Func<byte[], byte[]> Hasher(string name)
        {
            switch ((name ?? "SHA1").ToUpperInvariant())
            {
                case "SHA512": return b => { using (var a = SHA512.Create()) return a.ComputeHash(b); };
                case "SHA384": return b => { using (var a = SHA384.Create()) return a.ComputeHash(b); };
                case "SHA256": return b => { using (var a = SHA256.Create()) return a.ComputeHash(b); };
                case "SHA1": return b => { using (var a = SHA1.Create()) return a.ComputeHash(b); };
                default: throw new NotSupportedException("Hash algorithm " + name + " is not supported.");
            }
        }

        private static byte[] Aes(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                using (var decryptor = aes.CreateDecryptor(key, iv))
                    return decryptor.TransformFinalBlock(data, 0, data.Length - data.Length % 16);
            }
        }
    }
}
