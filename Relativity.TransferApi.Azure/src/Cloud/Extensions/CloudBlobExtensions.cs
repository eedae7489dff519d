/*
 * Exposes blob properties as a name-to-value dictionary through the core GetPublicProperties
 * helper.
 */
using System.Collections.Generic;
using Microsoft.Azure.Storage.Blob;
using Relativity.TransferApi.Core.Extensions;

namespace Relativity.TransferApi.Azure.Cloud.Extensions
{
	internal static class CloudBlobExtensions
	{
		internal static IDictionary<string, object> AsDictionary(this BlobProperties cloudBlobProperties)
		{
			return cloudBlobProperties.GetPublicProperties();
		}
	}
}
