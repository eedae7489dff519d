using Microsoft.Azure.Storage.Auth;

namespace Relativity.TransferApi.Azure.Extensions.Cloud
{
	internal static class StorageCredentialsExtensions
	{
		/// <summary>
		/// The secret the credentials carry: the SAS token or the account key; null for
		/// others.
		/// </summary>
		public static string ExtractToken(this StorageCredentials credentials)
		{
			if (credentials.IsSAS)
			{
				return credentials.SASToken;
			}

			if (credentials.IsSharedKey)
			{
				return credentials.ExportBase64EncodedKey();
			}

			return null;
		}
	}
}
