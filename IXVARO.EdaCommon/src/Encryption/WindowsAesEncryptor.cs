/*
 * AES with a fixed key and IV through one shared static provider. Encrypt turns text into
 * Windows-1252 bytes, encrypts them, maps the cipher bytes back to a Windows-1252 string and
 * Base64-encodes that. Decrypt decodes Base64, reads those bytes as UTF-8 text and runs the same
 * Transform with a decryptor, returning an empty string on any failure.
 */
namespace IXVARO.EdaCommon.Encryption;

using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class WindowsAesEncryptor : IEncryptor
{
	// Placeholder: supply the deployment's 16-byte IV.
	private static readonly byte[] Iv = new byte[16];

	// Placeholder: supply the deployment's 32-byte key.
	private static readonly byte[] Key = new byte[32];

	/// <summary>
	/// Shared by all calls; each call makes its own transform from Key and Iv.
	/// </summary>
	private static readonly AesCryptoServiceProvider Provider = new AesCryptoServiceProvider { KeySize = 256 };
	private static readonly Encoding Windows1252Encoding = Encoding.GetEncoding(1252);

	public string Decrypt(string textToDecrypt)
	{
		if (string.IsNullOrEmpty(textToDecrypt))
		{
			return string.Empty;
		}

		try
		{
			var aesBytes = Convert.FromBase64String(textToDecrypt);
			var aesBytesAsWin1252 = Encoding.UTF8.GetString(aesBytes);
			var transfom = Provider.CreateDecryptor(Key, Iv);
			return Transform(aesBytesAsWin1252, transfom);
		}
		catch
		{
			// If the encrypted text was invalid, the transform function will throw.
		}

		// Bad Base64 and a failed decrypt both end here, so callers cannot tell them from empty
		// input.
		return string.Empty;
	}

	public string Encrypt(string textToEncrypt)
	{
		if (string.IsNullOrEmpty(textToEncrypt))
		{
			return string.Empty;
		}

		var transform = Provider.CreateEncryptor(Key, Iv);
		var encryptedText = Transform(textToEncrypt, transform);
		// Base64Encode is a GenUtils string extension.
		var base64Text = encryptedText.Base64Encode();
		return base64Text;
	}

	/// <summary>
	/// Serves both directions: the text becomes Windows-1252 bytes, passes through the
	/// CryptoStream, and the output bytes are mapped back to characters with the same code page.
	/// </summary>
	private static string Transform(string text, ICryptoTransform transform)
	{
		if (text == null)
		{
			return null;
		}

		using (var stream = new MemoryStream())
		using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
		{
			var input = Windows1252Encoding.GetBytes(text);

			// Write the data into the stream as encrypted data.
			cryptoStream.Write(input, 0, input.Length);
			// Writes the final padded block; without it ToArray would miss the last block.
			cryptoStream.FlushFinalBlock();

			return Windows1252Encoding.GetString(stream.ToArray());
		}
	}
}
