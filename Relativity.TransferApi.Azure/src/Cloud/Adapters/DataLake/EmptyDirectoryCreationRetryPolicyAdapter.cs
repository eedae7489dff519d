/*
 * Provides the Polly policy that retries empty-directory creation. It handles only
 * FailedToCreateEmptyDirectoryException, while retry counts and logging come from the base class,
 * labelled with the operation name.
 */
using Polly;
using Relativity.TransferApi.Core.Utility.Adapters;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.DataLake
{
	internal class EmptyDirectoryCreationRetryPolicyAdapter : RetryPolicyAdapterBase
	{
		public EmptyDirectoryCreationRetryPolicyAdapter(ILogger logger) : base(logger, "creation of an empty directory") {}
		protected override PolicyBuilder DefinePolicyBuilderHook()
		{
			return Policy
				.Handle<FailedToCreateEmptyDirectoryException>();
		}
	}
}
