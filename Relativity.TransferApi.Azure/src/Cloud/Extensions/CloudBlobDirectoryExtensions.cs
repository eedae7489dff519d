/*
 * Turns a blob directory into a blob directory node built from its container name, storage account
 * root URI and prefix.
 */
using System;
using Microsoft.Azure.Storage.Blob;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Nodes;

namespace Relativity.TransferApi.Azure.Cloud.Extensions
{
	internal static class CloudBlobDirectoryExtensions
	{
		internal static IDirectory ToNode(this CloudBlobDirectory cloudBlobDirectory)
		{
			var storageUri = cloudBlobDirectory.Container.Uri.GetLeftPart(UriPartial.Authority);

			return AzureNodeBuilder.Blob
				.WithContext(cloudBlobDirectory.Container.Name, new Uri(storageUri))
				.WithRelativePath(cloudBlobDirectory.Prefix)
				.CreateDirectory();
		}
	}
}
