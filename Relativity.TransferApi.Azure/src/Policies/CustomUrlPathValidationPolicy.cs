/*
 * Validates only the blob name inside a transfer item's URL: the absolute path is parsed as a URI,
 * BlobUriBuilder splits off the account and container, and the remaining blob name is passed to
 * the composite path validator.
 */
using System;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Relativity.FilePaaS.PathValidator;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Azure.Policies
{
	internal sealed class CustomUrlPathValidationPolicy : IPathValidationPolicy
	{
		private readonly ICompositePathValidator _pathValidator;

		public CustomUrlPathValidationPolicy(ICompositePathValidator pathValidator)
		{
			_pathValidator = pathValidator;
		}

		public Task ValidatePathAsync(IReadOnlyReference transferItemReference)
		{
			var uri = new Uri(transferItemReference.AbsolutePath);
			var blobUriBuilder = new BlobUriBuilder(uri);
			string path = blobUriBuilder.BlobName;
			_pathValidator.Validate(path, false);
			return Task.CompletedTask;
		}
	}
}
