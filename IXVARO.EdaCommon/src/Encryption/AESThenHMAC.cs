namespace IXVARO.EdaCommon.Encryption;

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Password-based authenticated encryption: AES-256-CBC, then HMAC-SHA256 over everything before
/// the tag. Both keys are derived from the password (PBKDF2) with their own random salts.
/// Layout (Base64): [non-secret payload][crypt salt][auth salt][IV][cipher text][tag].
/// </summary>
public class AESThenHMAC
{
	private const int BlockBitSize = 128;
	private const int KeyBitSize = 256;
	/// <summary>
	/// 8 bytes per salt. Each key has its own salt, so the two keys differ even with one password.
	/// </summary>
	private const int SaltBitSize = 64;
	private const int Iterations = 10000;
	private const int MinPasswordLength = 12;

	private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

	public string SimpleEncryptWithPassword(string secretMessage, string password, byte[] nonSecretPayload = null)
	{
		// Null or empty is refused. Whitespace-only text is accepted here, unlike in decryption.
		if (string.IsNullOrEmpty(secretMessage))
			throw new ArgumentException("Secret Message Required!", nameof(secretMessage));

		var cipherText = EncryptWithPassword(Encoding.UTF8.GetBytes(secretMessage), password, nonSecretPayload);
		return Convert.ToBase64String(cipherText);
	}

	/// <summary>
	/// nonSecretPayloadLength must match the payload given at encryption. Otherwise the salts are
	/// read from the wrong offsets and authentication fails.
	/// </summary>
	public string SimpleDecryptWithPassword(string encryptedMessage, string password, int nonSecretPayloadLength = 0)
	{
		if (string.IsNullOrWhiteSpace(encryptedMessage))
			throw new ArgumentException("Encrypted Message Required!", nameof(encryptedMessage));

		var plainText = DecryptWithPassword(Convert.FromBase64String(encryptedMessage), password, nonSecretPayloadLength);
		return Encoding.UTF8.GetString(plainText);
	}

	private static byte[] EncryptWithPassword(byte[] secretMessage, string password, byte[] nonSecretPayload)
	{
		CheckPassword(password);
		// Null means no payload, so the header is just the two salts.
		nonSecretPayload ??= new byte[0];

		var cryptSalt = NewSalt();
		var authSalt = NewSalt();
		var cryptKey = DeriveKey(password, cryptSalt);
		var authKey = DeriveKey(password, authSalt);

		// This order fixes the offsets: the crypt salt starts at the payload length, and the auth
		// salt follows it.
		var header = nonSecretPayload.Concat(cryptSalt).Concat(authSalt).ToArray();

		byte[] iv;
		byte[] cipherText;
		using (var aes = new AesManaged { KeySize = KeyBitSize, BlockSize = BlockBitSize, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
		{
			aes.GenerateIV();
			iv = aes.IV;
			using (var encrypter = aes.CreateEncryptor(cryptKey, iv))
			using (var cipherStream = new MemoryStream())
			{
				// Disposing the CryptoStream writes the final padded block. ToArray must come
				// after it.
				using (var cryptoStream = new CryptoStream(cipherStream, encrypter, CryptoStreamMode.Write))
				{
					cryptoStream.Write(secretMessage, 0, secretMessage.Length);
				}
				cipherText = cipherStream.ToArray();
			}
		}

		var body = header.Concat(iv).Concat(cipherText).ToArray();
		using (var hmac = new HMACSHA256(authKey))
		{
			// The tag covers the payload, salts, IV and cipher text, so changing any of them fails
			// authentication.
			return body.Concat(hmac.ComputeHash(body)).ToArray();
		}
	}

	/// <summary>
	/// Throws when the text is too short or the tag does not match (wrong password or altered text).
	/// </summary>
	private static byte[] DecryptWithPassword(byte[] encryptedMessage, string password, int nonSecretPayloadLength)
	{
		CheckPassword(password);

		var saltLength = SaltBitSize / 8;
		var ivLength = BlockBitSize / 8;
		// The auth key comes first because the tag is checked before any decryption.
		using (var hmac = new HMACSHA256(DeriveKey(password, Slice(encryptedMessage, nonSecretPayloadLength + saltLength, saltLength))))
		{
			var tagLength = hmac.HashSize / 8;
			var headerLength = nonSecretPayloadLength + saltLength + saltLength;
			// Worked minimum with no payload: 8 + 8 + 16 IV + 16 one block + 32 tag = 80 bytes.
			if (encryptedMessage.Length < headerLength + ivLength + BlockBitSize / 8 + tagLength)
				throw new CryptographicException("Encrypted text is too short.");

			var bodyLength = encryptedMessage.Length - tagLength;
			var expectedTag = hmac.ComputeHash(encryptedMessage, 0, bodyLength);
			var sentTag = Slice(encryptedMessage, bodyLength, tagLength);

			// Compare every byte so the time taken does not tell where a mismatch is.
			var compare = 0;
			// No early exit: all 32 bytes are compared every time.
			for (var i = 0; i < tagLength; i++)
				compare |= expectedTag[i] ^ sentTag[i];
			if (compare != 0)
				throw new CryptographicException("Encrypted text failed authentication.");

			// The crypt key is derived only after the tag has matched.
			var cryptKey = DeriveKey(password, Slice(encryptedMessage, nonSecretPayloadLength, saltLength));
			var iv = Slice(encryptedMessage, headerLength, ivLength);
			using (var aes = new AesManaged { KeySize = KeyBitSize, BlockSize = BlockBitSize, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
			using (var decrypter = aes.CreateDecryptor(cryptKey, iv))
			using (var plainStream = new MemoryStream())
			{
				// Disposing the stream processes the last block and removes the PKCS7 padding.
				using (var decrypterStream = new CryptoStream(plainStream, decrypter, CryptoStreamMode.Write))
				{
					// The cipher text runs from after the IV up to the tag.
					decrypterStream.Write(encryptedMessage, headerLength + ivLength, bodyLength - headerLength - ivLength);
				}
				return plainStream.ToArray();
			}
		}
	}

	private static void CheckPassword(string password)
	{
		// At least 12 characters, and not all whitespace. This check applies to both encryption
		// and decryption.
		if (string.IsNullOrWhiteSpace(password) || password.Length < MinPasswordLength)
			throw new ArgumentException($"Must have a password of at least {MinPasswordLength} characters!", nameof(password));
	}

	private static byte[] NewSalt()
	{
		var salt = new byte[SaltBitSize / 8];
		Random.GetBytes(salt);
		return salt;
	}

	private static byte[] DeriveKey(string password, byte[] salt)
	{
		// 10000 iterations per key, and every encrypt or decrypt derives two keys.
		using (var generator = new Rfc2898DeriveBytes(password, salt, Iterations))
		{
			return generator.GetBytes(KeyBitSize / 8);
		}
	}

	private static byte[] Slice(byte[] source, int offset, int length)
	{
		var result = new byte[length];
		Buffer.BlockCopy(source, offset, result, 0, length);
		return result;
	}
}
