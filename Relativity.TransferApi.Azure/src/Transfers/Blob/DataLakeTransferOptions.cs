/*
 * Builds fresh TransferOptions defaults for Data Lake directory and file transfers. Both share the
 * overwrite, exclusion, retry and custom-attributes defaults from Constants. They differ only in
 * Recursive, which comes from the directory or file default in AzureConstants. Each call returns a
 * new object, so a caller can change it without affecting others.
 */
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Azure.Transfers.Blob
{
	internal static class DataLakeTransferOptions
	{
		internal static TransferOptions CreateDirectoryDefault()
		{
			return new TransferOptions
			{
				OverwritePolicy = Constants.DefaultOverwritingPolicy,
				ExclusionPolicy = Constants.DefaultExclusionPolicy,
				RetryPolicy = Constants.DefaultRetryPolicy,
				CustomAttributesPolicy = Constants.DefaultCustomAttributesPolicy,
				Recursive = AzureConstants.DefaultDirectoryRecursiveOption,
			};
		}

		internal static TransferOptions CreateFileDefault()
		{
			return new TransferOptions
			{
				OverwritePolicy = Constants.DefaultOverwritingPolicy,
				ExclusionPolicy = Constants.DefaultExclusionPolicy,
				RetryPolicy = Constants.DefaultRetryPolicy,
				CustomAttributesPolicy = Constants.DefaultCustomAttributesPolicy,
				Recursive = AzureConstants.DefaultFileRecursiveOption,
			};
		}
	}
}
