/*
 * Builds the blob input adapter for one transfer, choosing by the transfer options whether the
 * source's top-level directory is reproduced at the cloud destination; either variant gets the
 * shared local adapter and a new blob reference adapter.
 */
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Blob;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Blob
{
	internal sealed class BlobDestinationAdapterFactory
	{
		private readonly ILocalAdapter _localAdapter;
		private readonly ICloudBlobClientFactory _blobClientFactory;

		public BlobDestinationAdapterFactory(ILocalAdapter localAdapter, ICloudBlobClientFactory blobClientFactory)
		{
			_localAdapter = localAdapter;
			_blobClientFactory = blobClientFactory;
		}

		public ICloudInputBlobAdapter Create(TransferOptions transferOptions)
		{
			BlobReferenceAdapter blobReferenceAdapter = new BlobReferenceAdapter(_blobClientFactory);
			
			// When SkipTopLevelDirectory is true the destination is used as given; otherwise the
			// adapter nests directory content under a node named after the source.
			return transferOptions.SkipTopLevelDirectory 
				? new SkipTopLevelDirectoryCloudInputBlobAdapter(_localAdapter, blobReferenceAdapter) 
				: new IncludeTopLevelDirectoryCloudInputBlobAdapter(_localAdapter, blobReferenceAdapter);
		}
	}
}
