/*
 * Encrypts text by chaining three AES-256-CBC passes with password-derived keys, each pass
 * re-encoding the previous output. Decryption undoes the passes in reverse order. The cipher
 * objects are rebuilt on every call, and any failure, including a rejected component unlock, comes
 * back as an empty string.
 */
using System;
using System.Collections.Generic;
using VELMELIA.GenUtils.Encryption;

namespace IXVARO.IxvaroInterop.Encryption
{
	public class LegacyIxvaroEncryptor : IEncryptor
	{
		private const string ChilkatBundleKey = "<CHILKAT_UNLOCK_CODE>";

		public string Decrypt(string textToDecrypt)
		{
			if (string.IsNullOrEmpty(textToDecrypt))
			{
				return "";
			}
			try
			{
				List<Chilkat.Crypt2> aesCryptKeys = GetAesCryptKeys();
				// Encrypt applies the keys in list order, so the third key's layer is outermost.
				// Reversing the list peels that layer off first.
				aesCryptKeys.Reverse();
				foreach (Chilkat.Crypt2 item in aesCryptKeys)
				{
					textToDecrypt = item.DecryptStringENC(textToDecrypt);
				}
			}
			catch
			{
				textToDecrypt = "";
			}
			return textToDecrypt;
		}

		public string Encrypt(string textToEncrypt)
		{
			if (string.IsNullOrEmpty(textToEncrypt))
			{
				return "";
			}
			try
			{
				foreach (Chilkat.Crypt2 aesCryptKey in GetAesCryptKeys())
				{
					textToEncrypt = aesCryptKey.EncryptStringENC(textToEncrypt);
				}
			}
			catch
			{
				textToEncrypt = "";
			}
			return textToEncrypt;
		}

		/// <summary>
		/// Derives a 256-bit key from the password as hex and installs it. The encoding argument
		/// only controls how the ciphertext is written and read as text.
		/// </summary>
		private Chilkat.Crypt2 GenerateAesCrypt(string password, string encoding)
		{
			Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
			if (!crypt.UnlockComponent(ChilkatBundleKey))
			{
				throw new Exception("Invalid serial number was specified for encryption component");
			}
			crypt.CryptAlgorithm = "aes";
			crypt.CipherMode = "cbc";
			crypt.KeyLength = 256;
			crypt.EncodingMode = encoding;
			crypt.SetEncodedKey(crypt.GenEncodedSecretKey(password, "hex"), "hex");
			return crypt;
		}

		private List<Chilkat.Crypt2> GetAesCryptKeys()
		{
			return new List<Chilkat.Crypt2>
			{
				GenerateAesCrypt("<LEGACY_KEY_PASSWORD_1>", "base64"),
				GenerateAesCrypt("<LEGACY_KEY_PASSWORD_2>", "hex"),
				GenerateAesCrypt("<LEGACY_KEY_PASSWORD_3>", "base64")
			};
		}
	}
}
