/*
 * Hashes a string's UTF-8 bytes with MD5, SHA-1 or SHA-256, chosen by HashType, and reports the
 * byte count through byteCount; any other HashType value throws ArgumentException. For example,
 * "é" gives byteCount 2.
 */
using System;
using System.Text;
using System.Security.Cryptography;
namespace ZalsaRen.Analytics.NearDuplicate
{
	public static class HashEngine
	{
		static HashAlgorithm CreateCryptoTransform(HashType type)
		{
			switch (type)
			{
				case HashType.MD5: return new MD5CryptoServiceProvider();
				case HashType.Sha1: return new SHA1CryptoServiceProvider();
				case HashType.Sha256: return new SHA256Managed();
				default: throw new ArgumentException("Unrecognized hash type");
			}
		}
		internal static byte[] ProcessFullString(string aString, HashType type, out int byteCount)
		{
			var bytes = Encoding.UTF8.GetBytes(aString);
			byteCount = bytes.Length;
			using (HashAlgorithm hash = CreateCryptoTransform(type))
			{
				return hash.ComputeHash(bytes);
			}
		}
	}
}
