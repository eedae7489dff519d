/*
 * Encrypts with password-based AESThenHMAC, using the byteKey bytes decoded as UTF-8 text as the
 * password and the payload bytes as the extra data. Failures are caught, leave an empty result and
 * store the exception message in ErrorMessage.
 */
namespace IXVARO.EdaCommon.Encryption;

using System;
using System.Text;

using VELMELIA.GenUtils.Encryption;

public class IxvaroEncryptor : IEncryptor
{
	private readonly byte[] byteKey = Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");

	private readonly byte[] payload = Encoding.UTF8.GetBytes("PAYLOAD_PLACEHOLDER");

	/// <summary>
	/// Holds the last failure message and is never cleared on success, so it can be stale.
	/// </summary>
	public string ErrorMessage { get; private set; }

	public string Decrypt(string textToDecrypt)
	{
		string result = string.Empty;

		if (string.IsNullOrEmpty(textToDecrypt))
		{
			return string.Empty;
		}

		string uniPassword = Encoding.UTF8.GetString(this.byteKey);

		try
		{
			// Decrypt passes only payload.Length where Encrypt passes the bytes, so the payload
			// field must stay unchanged for stored values to decrypt.
			result = new AESThenHMAC().SimpleDecryptWithPassword(textToDecrypt, uniPassword, payload.Length);
		}
		catch (Exception e)
		{
			ErrorMessage = e.Message;
		}

		return result;
	}

	public string Encrypt(string textToEncrypt)
	{
		string result = string.Empty;

		if (string.IsNullOrEmpty(textToEncrypt))
		{
			return string.Empty;
		}

		string uniPassword = Encoding.UTF8.GetString(this.byteKey);

		try
		{
			result = new AESThenHMAC().SimpleEncryptWithPassword(textToEncrypt, uniPassword, this.payload);
		}
		catch (Exception e)
		{
			ErrorMessage = e.Message;
		}

		return result;
	}
}
