/*
 * Chooses a cipher by a two-character prefix token. Encrypt always uses IxvaroEncryptor and
 * prepends IxvaroToken. Decrypt strips IxvaroToken or EdaToken and hands the rest to the matching
 * encryptor, while any other input throws NotImplementedException, as does
 * EncryptUsingLegacyIxvaro. Null or empty input gives an empty string in every path that checks
 * it.
 */
namespace IXVARO.EdaCommon.Encryption;

using System;
using VELMELIA.GenUtils.Encryption;

public class Encryptor : VELMELIA.GenUtils.Encryption.IEncryptor, ILegacyEncryptor
{
	public const string EdaToken = "©©";
	public const string IxvaroToken = "ÜÜ";
	public const string LegacyIxvaroToken = "¶¶";

	private readonly VELMELIA.GenUtils.Encryption.IEncryptor EncryptorForEDA = new IXVARO.EdaCommon.Encryption.EdaEncryptor();
	private readonly VELMELIA.GenUtils.Encryption.IEncryptor EncryptorForIXVARO = new IXVARO.EdaCommon.Encryption.IxvaroEncryptor();

	public string Encrypt(string textToEncrypt)
	{
		// New values are always written with the IXVARO scheme and IxvaroToken.
		return EncryptUsingIxvaro(textToEncrypt);
	}

	public string Decrypt(string textToDecrypt)
	{
		// Checked before any token test, so an empty stored value returns empty instead of
		// throwing.
		if (string.IsNullOrEmpty(textToDecrypt))
		{
			return string.Empty;
		}

		// Values starting with LegacyIxvaroToken, or with no token at all, fall through to the throw.
		if (textToDecrypt.StartsWith(IxvaroToken))
		{
			return DecryptUsingIxvaro(textToDecrypt);
		}
		else if (textToDecrypt.StartsWith(EdaToken))
		{
			return DecryptUsingEda(textToDecrypt);
		}
		else
		{
			throw new NotImplementedException("Legacy Ixvaro Encryption is implemented in IxvaroInterop.Encryption.LegacyEncryptor because it uses Chilkat which cannot be referenced in Core.");
		}
	}

	public string EncryptUsingEda(string textToEncrypt)
	{
		if (string.IsNullOrEmpty(textToEncrypt))
		{
			return string.Empty;
		}
		// Output is "©©" followed by the WindowsAesEncryptor result, which Decrypt later routes
		// back by that prefix.
		return EdaToken + this.EncryptorForEDA.Encrypt(textToEncrypt);
	}

	public string EncryptUsingLegacyIxvaro(string textToEncrypt)
	{
		throw new NotImplementedException("Legacy Ixvaro Encryption is implemented in IxvaroInterop.Encryption.LegacyEncryptor because it uses Chilkat which cannot be referenced in Core.");
	}

	private string DecryptUsingEda(string encryptedText)
	{
		// Substring removes the two token characters so only the cipher text reaches the EDA
		// encryptor.
		return this.EncryptorForEDA.Decrypt(encryptedText.Substring(EdaToken.Length));
	}

	private string DecryptUsingIxvaro(string encryptedText)
	{
		return this.EncryptorForIXVARO.Decrypt(encryptedText.Substring(IxvaroToken.Length));
	}

	private string EncryptUsingIxvaro(string textToEncrypt)
	{
		// Empty input returns empty with no token, and Decrypt maps empty back to empty.
		if (string.IsNullOrEmpty(textToEncrypt))
		{
			return string.Empty;
		}
		var s = IxvaroToken + this.EncryptorForIXVARO.Encrypt(textToEncrypt);
		return s;
	}
}
