/*
 * Reads the source file's access, creation, modification and status-change times and writes them,
 * as UTC round-trip strings, into the destination blob's custom properties along with a version
 * marker. The file info comes from the safe Bedrock factory, which falls back to
 * BedrockDefaultFileInfo when real file info cannot be created.
 */
using System;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.FileInfo;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Azure.Policies.Metadata
{
	internal class BedrockAttributesUploadPolicy : ICustomAttributesPolicy
	{
		private readonly IFileInfoFactory _fileInfoFactory;

		public BedrockAttributesUploadPolicy(IFileInfoFactory fileInfoFactory)
		{
			_fileInfoFactory = fileInfoFactory;
		}

		public Task SetAttributesCallbackAsync(
			IReadOnlyReference sourceItemReference,
			IReadWriteReference destinationItemReference)
		{
			IFileInfo fileInfo = _fileInfoFactory.CreateSafeFileInfoForBedrock(sourceItemReference.AbsolutePath);
			var metadataAttributes = destinationItemReference.CustomProperties;

			// AddOrUpdate overwrites values already present in the destination properties, so the
			// local file's times replace them.
			metadataAttributes.AddOrUpdate(
				BedrockMetadataConstants.ACCESS_DATE_ATTRIBUTE,
				BedrockHelper.FormatDateTime(fileInfo.LastAccessTime));

			metadataAttributes.AddOrUpdate(
				BedrockMetadataConstants.CREATE_DATE_ATTRIBUTE,
				BedrockHelper.FormatDateTime(fileInfo.CreationTime));

			metadataAttributes.AddOrUpdate(
				BedrockMetadataConstants.MODIFY_DATE_ATTRIBUTE,
				BedrockHelper.FormatDateTime(fileInfo.LastWriteTime));

			metadataAttributes.AddOrUpdate(
				BedrockMetadataConstants.CHANGE_DATE_ATTRIBUTE,
				BedrockHelper.FormatDateTime(fileInfo.LastStatusChangeTime));

			metadataAttributes.AddOrUpdate(BedrockMetadataConstants.VERSION_ATTRIBUTE, "v1");

			// The Guid is added only if there is no UUID attribute. Otherwise a new Guid shall not be added this is why we use TryAdd here
			metadataAttributes.TryAdd(BedrockMetadataConstants.UUID_ATTRIBUTE, $"{Guid.NewGuid()}");

			return Task.CompletedTask;
		}
	}
}
