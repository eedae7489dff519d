using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Auth;
using Relativity.TransferApi.Core.Extensions;

namespace Relativity.TransferApi.Azure.Authentication
{
	/// <summary>
	/// Thin wrapper over the legacy StorageCredentials; TokenCredential is set only by the OAuth
	/// constructor, so it is null for every other kind.
	/// </summary>
	public sealed class TapiStorageCredentials
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TapiStorageCredentials"/> class using anonymous credentials.
		/// </summary>
		public TapiStorageCredentials()
		{
			StorageCredentials = new StorageCredentials();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TapiStorageCredentials"/> class using the specified account name and key.
		/// </summary>
		/// <param name="accountName">The account name to use.</param>
		/// <param name="keyValue">The account key to use.</param>
		public TapiStorageCredentials(string accountName, string keyValue)
			: this(accountName, keyValue, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TapiStorageCredentials"/> class using the specified account name and key.
		/// </summary>
		/// <param name="accountName">The account name to use.</param>
		/// <param name="keyValue">The account key to use.</param>
		public TapiStorageCredentials(string accountName, byte[] keyValue)
			: this(accountName, keyValue, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TapiStorageCredentials"/> class using the specified account name and key.
		/// </summary>
		/// <param name="accountName">The account name to use.</param>
		/// <param name="keyValue">The account key to use.</param>
		/// <param name="keyName">The key name to use.</param>
		public TapiStorageCredentials(string accountName, string keyValue, string keyName)
		{
			StorageCredentials = new StorageCredentials(accountName, keyValue, keyName);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TapiStorageCredentials"/> class using the specified account name and key.
		/// </summary>
		/// <param name="accountName">The account name to use.</param>
		/// <param name="keyValue">The account key to use.</param>
		/// <param name="keyName">The key name to use.</param>
		public TapiStorageCredentials(string accountName, byte[] keyValue, string keyName)
		{
			StorageCredentials = new StorageCredentials(accountName, keyValue, keyName);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TapiStorageCredentials"/> class using the specified shared access signature token.
		/// </summary>
		/// <param name="sasToken">A string containing the shared access signature token value. Query parameter names in the token must be URL-decoded. Use the HttpUtility.UrlDecode method if necessary.</param>
		public TapiStorageCredentials(string sasToken)
		{
			StorageCredentials = new StorageCredentials(sasToken);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TapiStorageCredentials"/> class with the specified OAuth2 access token.
		/// </summary>
		/// <param name="tokenCredential">An OAuth2 token.</param>
		public TapiStorageCredentials(TokenCredential tokenCredential)
		{
			TokenCredential = tokenCredential;
			StorageCredentials = new StorageCredentials(tokenCredential);
		}

		/// <summary>
		/// Returns the string representation of the Shared Access Signature token including the leading '?' if set and it is not empty, otherwise returns empty string.
		/// </summary>
		public string SASToken => StorageCredentials.SASToken;

		/// <summary>
		/// Gets the storage account name associated with the credentials.
		/// </summary>
		public string AccountName => StorageCredentials.AccountName;

		/// <summary>
		/// Gets the key name associated with the credentials.
		/// </summary>
		public string KeyName => StorageCredentials.KeyName;

		/// <summary>
		/// Gets the value indicating that the credentials are anonymous.
		/// </summary>
		public bool IsAnonymous => StorageCredentials.IsAnonymous;

		/// <summary>
		/// Gets the value indicating that the credentials are shared access signature.
		/// </summary>
		public bool IsSAS => StorageCredentials.IsSAS;

		/// <summary>
		/// Gets the value indicating that the credentials are shared key.
		/// </summary>
		public bool IsSharedKey => StorageCredentials.IsSharedKey;

		/// <summary>
		/// Gets the value indicating that the credentials are token.
		/// </summary>
		public bool IsToken => StorageCredentials.IsToken;

		/// <summary>
		/// Gets the SAS signature.
		/// </summary>
		public string SASSignature => StorageCredentials.SASSignature;

		internal TokenCredential TokenCredential { get; }

		internal StorageCredentials StorageCredentials { get; }

		/// <summary>
		/// Updates the account key to a new value.
		/// </summary>
		/// <param name="keyValue">A string containing the new account key.</param>
		public void UpdateKey(string keyValue)
		{
			StorageCredentials.UpdateKey(keyValue);
		}

		/// <summary>
		/// Updates the account key to a new value.
		/// </summary>
		/// <param name="keyValue">A string containing the new account key.</param>
		/// <param name="keyName">A string containing the key name.</param>
		public void UpdateKey(string keyValue, string keyName)
		{
			StorageCredentials.UpdateKey(keyValue, keyName);
		}

		/// <summary>
		/// Updates the account key to a new value.
		/// </summary>
		/// <param name="keyValue">A byte array containing the new account key.</param>
		public void UpdateKey(byte[] keyValue)
		{
			StorageCredentials.UpdateKey(keyValue, null);
		}

		/// <summary>
		/// Updates the account key to a new value.
		/// </summary>
		/// <param name="keyValue">A byte array containing the new account key.</param>
		/// <param name="keyName">A string containing the key name.</param>
		public void UpdateKey(byte[] keyValue, string keyName)
		{
			StorageCredentials.UpdateKey(keyValue, keyName);
		}

		/// <summary>
		/// Updates the shared access signature associated with this credential.
		/// </summary>
		/// <param name="sasToken">A string containing the new shared access signature token value.</param>
		public void UpdateSASToken(string sasToken)
		{
			StorageCredentials.UpdateSASToken(sasToken);
		}

		/// <summary>
		/// Returns the key as a byte array if the credentials are SharedKey.
		/// </summary>
		/// <returns>The key as a byte array if the credentials are SharedKey.</returns>
		public byte[] ExportKey()
		{
			return StorageCredentials.ExportKey();
		}

		/// <summary>
		/// Transform the resource Uri adding the SAS signature if needed.
		/// </summary>
		/// <param name="resourceUri">The resource Uri.</param>
		/// <returns>An updated Uri, containing the SAS signature if needed.</returns>
		/// <remarks><para>When using shared key or anonymous credentials, the original Uri is returned.</para></remarks>
		public System.Uri TransformUri(System.Uri resourceUri)
		{
			return StorageCredentials.TransformUri(resourceUri);
		}

		/// <summary>
		/// Transform the addressable uri, to add credential in the Uri if possible
		/// </summary>
		/// <param name="resourceUri">The StorageUri of the resource, addressable in the primary and secondary location.</param>
		/// <returns>The updated StorageUri containing the StorageCredentialsSharedAccessSignature information.</returns>
		public StorageUri TransformUri(StorageUri resourceUri)
		{
			return StorageCredentials.TransformUri(resourceUri);
		}

		public string ExportBase64EncodedKey()
		{
			return StorageCredentials.ExportBase64EncodedKey();
		}

		/// <summary>
		/// Throws if other is null, because other.StorageCredentials is read directly.
		/// </summary>
		public bool Equals(TapiStorageCredentials other)
		{
			return StorageCredentials.Equals(other.StorageCredentials);
		}

		/// <summary>
		/// Prints at most the first five characters of the secret so logs can tell credentials
		/// apart without revealing them. TokenCredential is only dereferenced when IsToken, which
		/// only the OAuth constructor yields.
		/// </summary>
		public override string ToString()
		{
			if (IsSAS)
			{
				return $"SAS Token={SASToken.SafeFirstChars(5)}";
			}

			if (IsSharedKey)
			{
				return $"Shared Key={ExportBase64EncodedKey().SafeFirstChars(5)}";
			}

			if (IsToken)
			{
				return $"Bearer Token={TokenCredential.Token.SafeFirstChars(5)}";
			}

			return "Anonymous Storage Credentials";
		}
	}
}
