/*
 * Exposes file and directory properties of Azure file shares as name-to-value dictionaries, both
 * through the same core GetPublicProperties helper.
 */
using System.Collections.Generic;
using Microsoft.Azure.Storage.File;
using Relativity.TransferApi.Core.Extensions;

namespace Relativity.TransferApi.Azure.Cloud.Extensions
{
	internal static class CloudFileExtensions
	{
		internal static IDictionary<string, object> AsDictionary(this FileProperties cloudFileProperties)
		{
			return cloudFileProperties.GetPublicProperties();
		}

		internal static IDictionary<string, object> AsDictionary(this FileDirectoryProperties cloudDirectoryProperties)
		{
			return cloudDirectoryProperties.GetPublicProperties();
		}
	}
}
