/*
 * Wraps the three-layer legacy cipher and marks its output with a two-character prefix so stored
 * text can be told apart. Decryption accepts text with or without that prefix.
 */
using VELMELIA.GenUtils.Encryption;
using IXVARO.EdaCommon.Encryption;

namespace IXVARO.IxvaroInterop.Encryption
{
	public class LegacyEncryptor : IEncryptor, ILegacyEncryptor
	{
		private readonly IEncryptor _legacyIxvaroEncryptor = new LegacyIxvaroEncryptor();

		public string Encrypt(string textToEncrypt)
		{
			return EncryptUsingLegacyIxvaro(textToEncrypt);
		}

		public string Decrypt(string textToDecrypt)
		{
			if (string.IsNullOrEmpty(textToDecrypt))
			{
				return string.Empty;
			}
			// Unprefixed input is decrypted whole, so ciphertext without the marker is accepted
			// too.
			if (!textToDecrypt.StartsWith("¶¶"))
			{
				return _legacyIxvaroEncryptor.Decrypt(textToDecrypt);
			}
			return _legacyIxvaroEncryptor.Decrypt(textToDecrypt.Substring("¶¶".Length));
		}

		public string EncryptUsingEda(string textToEncrypt)
		{
			throw new System.NotImplementedException("EDA Encryption is implemented in IXVARO.Core.Encryption.Encryptor.");
		}

		public string EncryptUsingLegacyIxvaro(string textToEncrypt)
		{
			// Null or empty input yields an empty string with no prefix, and Decrypt maps that
			// back to empty.
			if (string.IsNullOrEmpty(textToEncrypt))
			{
				return string.Empty;
			}
			return "¶¶" + _legacyIxvaroEncryptor.Encrypt(textToEncrypt);
		}
	}
}
