/*
 * Encrypts and decrypts stored passwords by choosing between two encryptors. Unprotect checks the
 * ciphertext's leading characters to decide which encryptor decrypts it, and PassProtectorImpl
 * exposes the same static calls through instance interfaces.
 */
using System;
using IXVARO.EdaCommon.Encryption;
using IXVARO.IxvaroInterop.Encryption;
using VELMELIA.GenUtils.Encryption;

namespace IXVARO.Eda.Util
{
	public class PassProtector
	{
		public static string Protect(string plainText) => ((ILegacyEncryptor)new Encryptor()).EncryptUsingEda(plainText);

		public static string ProtectUsingLegacyIxvaro(string plainText) => ((ILegacyEncryptor)new LegacyEncryptor()).EncryptUsingLegacyIxvaro(plainText);

		public static string Unprotect(string encryptedText)
		{
			if (String.IsNullOrEmpty(encryptedText))
				return String.Empty;

			// Text starting with either two-character prefix goes to Encryptor, and anything else
			// is treated as LegacyEncryptor output. Null or empty input returns an empty string
			// before this check.
			return (encryptedText.StartsWith("©©") || encryptedText.StartsWith("ÜÜ")) ? ((IEncryptor)new Encryptor()).Decrypt(encryptedText) : ((IEncryptor)new LegacyEncryptor()).Decrypt(encryptedText);
		}
	}

	/// <summary>
	/// Encrypt and Decrypt forward to Protect and Unprotect, so IEncryptor callers get the same
	/// prefix-based dispatch.
	/// </summary>
	public class PassProtectorImpl : IPassProtector, IEncryptor
	{
		public string Protect(string plainText) => PassProtector.Protect(plainText);

		public string ProtectUsingLegacyIxvaro(string plainText) => PassProtector.ProtectUsingLegacyIxvaro(plainText);

		public string Unprotect(string encryptedText) => PassProtector.Unprotect(encryptedText);

		public string Decrypt(string textToDecrypt) => Unprotect(textToDecrypt);

		public string Encrypt(string textToEncrypt) => Protect(textToEncrypt);
	}
}
