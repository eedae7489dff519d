/*
 * Decides whether a storage failure should be retried beyond what the SDK's policies would do.
 * ShouldRetry is true when any entry in a list of predicates matches, and the list currently holds
 * a single case: a network timeout seen as a cancelled task.
 */
using System;
using System.Linq;
using Microsoft.Azure.Storage;
using Relativity.TransferApi.Azure.Interfaces.Cloud;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	internal class RetrySuitableCaseChecker : IRetryChecker
	{
		private const int _DEFAULT_AZURE_STORAGE_HTTP_STATUS_CODE = 306;

		/// <summary>
		/// To add a retryable case, add a predicate of the same signature here.
		/// </summary>
		private readonly Func<int, Exception, bool>[] _shouldRetryCases = {IsTaskCanceledExceptionDueToNetworkTimeout};

		public bool ShouldRetry(int statusCode, Exception exception)
		{
			return _shouldRetryCases.Any(shouldRetryCase => shouldRetryCase(statusCode, exception));
		}

		private static bool IsTaskCanceledExceptionDueToNetworkTimeout(int statusCode, Exception exception)
		{
			// All three conditions must hold. For example, status 306 with a StorageException
			// whose InnerException is a TaskCanceledException, which derives from
			// OperationCanceledException, returns true, while the same exception with status 500
			// returns false.
			return statusCode == _DEFAULT_AZURE_STORAGE_HTTP_STATUS_CODE &&
			       (exception is StorageException &&
			        exception.InnerException is OperationCanceledException);
		}
	}
}
