/*
 * Turns a local path string or an Azure storage object into a TransferItemReference that holds its
 * location, metadata, properties and whether it is a file. Cloud files and blobs are marked as
 * files and directories as not files. A plain string leaves that flag null and carries no
 * metadata. Null input throws ArgumentNullException, and any other unlisted type throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using Azure.Storage.Files.DataLake;
using Azure.Storage.Files.DataLake.Models;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.File;
using Relativity.TransferApi.Azure.Cloud.Extensions;
using Relativity.TransferApi.Azure.Properties;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	internal class CloudTransferItemConverter : ITransferItemConverter
	{
		public TransferItemReference Convert(object input)
		{
			switch (input)
			{
				case string path:
					return new TransferItemReference(path, null);
				case CloudFile cloudFile:
					return GetTransferItem(cloudFile.Uri, cloudFile.Metadata, cloudFile.Properties.AsDictionary(), true);
				case CloudFileDirectory cloudFileDirectory:
					return GetTransferItem(cloudFileDirectory.Uri, cloudFileDirectory.Metadata, cloudFileDirectory.Properties.AsDictionary(), false);
				case CloudBlob cloudBlob:
					return GetTransferItem(cloudBlob.Uri, cloudBlob.Metadata, cloudBlob.Properties.AsDictionary(), true);
				case CloudBlobDirectory cloudBlobDirectory:
					// A blob directory has no metadata or properties to read here, so empty
					// dictionaries are passed rather than null.
					return GetTransferItem(cloudBlobDirectory.Uri, new Dictionary<string, string>(), new Dictionary<string, object>(), false);
				case DataLakeCloudDirectory dataLakeCloudDirectory:
					// Only the path part of the URI is kept for a data lake directory, with no
					// metadata or properties.
					return new TransferItemReference(dataLakeCloudDirectory.AbsolutePath.AbsolutePath, false);
				case null:
					throw new ArgumentNullException(nameof(input));
				default:
					throw new ArgumentOutOfRangeException(nameof(input), Resources.InvalidParameterType);
			}
		}

		/// <summary>
		/// uri.ToString() keeps the full URI, so cloud items are referenced by scheme, host and
		/// path, unlike the data lake case.
		/// </summary>
		private static TransferItemReference GetTransferItem(Uri uri, IDictionary<string, string> metadata,
			IDictionary<string, object> properties, bool? isFile = null)
		{
			return new TransferItemReference(uri.ToString(), metadata, properties, isFile);
		}
	}

	internal class DataLakeCloudDirectory
	{
		public Uri AbsolutePath { get; }
	}
}
