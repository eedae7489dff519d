/*
 * File info used when real file info cannot be created: every timestamp reads 2000-01-01, Exists
 * reports true and FullName is empty.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.FileInfo;

namespace Relativity.TransferApi.Azure.Policies.Metadata
{
	internal class BedrockDefaultFileInfo : IFileInfo
	{
		public DateTime LastAccessTime => BedrockMetadataConstants.DateTimeDefaultValue;

		public DateTime CreationTime => BedrockMetadataConstants.DateTimeDefaultValue;

		public DateTime LastWriteTime => BedrockMetadataConstants.DateTimeDefaultValue;

		public DateTime LastStatusChangeTime => BedrockMetadataConstants.DateTimeDefaultValue;

		public bool Exists => true;

		public string FullName => string.Empty;
	}
}
