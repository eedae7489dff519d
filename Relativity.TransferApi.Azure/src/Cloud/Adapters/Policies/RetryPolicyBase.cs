/*
 * Wraps an SDK retry policy so that failures picked out by an IRetryChecker are also retried. When
 * the checker accepts a failure, the status handed to the wrapped policy is replaced with 500, and
 * the wrapped policy then decides the retry and its interval as it would for a server error. The
 * wrapped policy, the checker and the logger are passed along unchanged to every instance made by
 * CreateInstance.
 */
using System;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.RetryPolicies;
using Relativity.TransferApi.Azure.Interfaces.Cloud;
using Relativity.TransferApi.Core.Extensions;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	/// <summary>
	/// Base class for retry policy. The goal is to retry all 50x error codes
	/// </summary>
	internal class RetryPolicyBase : IExtendedRetryPolicy
	{
		private readonly IExtendedRetryPolicy _basePolicy;
		private readonly IRetryChecker _retryChecker;
		private readonly ILogger _logger;
		/// <summary>
		/// This status is substituted for failures the checker approves. It falls in the 50x range,
		/// which the class summary describes as retried.
		/// </summary>
		private const int _RETRYABLE_STATUS_CODE = 500;

		protected RetryPolicyBase(IExtendedRetryPolicy basePolicy, IRetryChecker retryChecker, ILogger logger)
		{
			_basePolicy = basePolicy;
			_retryChecker = retryChecker;
			_logger = logger;
		}

		/// <inheritdoc />
		public IRetryPolicy CreateInstance()
		{
			// The new instance shares the same wrapped policy and checker objects; nothing of its
			// own is reset.
			return new RetryPolicyBase(_basePolicy, _retryChecker, _logger);
		}

		/// <inheritdoc />
		public bool ShouldRetry(int currentRetryCount, int statusCode, Exception lastException,
			out TimeSpan retryInterval, OperationContext operationContext)
		{
			bool shouldRetry = _retryChecker.ShouldRetry(statusCode, lastException);
			// For example, status 306 with a timed-out cancellation becomes 500. Any other status
			// is passed through unchanged, so the wrapped policy keeps its usual rules.
			int newStatusCode = shouldRetry ? _RETRYABLE_STATUS_CODE : statusCode;

			return _basePolicy.ShouldRetry(currentRetryCount, newStatusCode, lastException, out retryInterval,
				operationContext);
		}

		/// <inheritdoc />
		public RetryInfo Evaluate(RetryContext retryContext, OperationContext operationContext)
		{
			// This goes through the status-rewriting ShouldRetry, so a checker-approved failure
			// gets a RetryInfo with the interval the wrapped policy computed.
			if (ShouldRetry(retryContext.CurrentRetryCount, retryContext.LastRequestResult.HttpStatusCode,
				retryContext.LastRequestResult.Exception, out var retryInterval,
				operationContext))
			{
				return new RetryInfo(retryContext) {RetryInterval = retryInterval};
			}

			// If the rewritten check declines, the wrapped policy's own Evaluate decides, and its
			// result, which may be null, is returned.
			var basePolicyResult = _basePolicy.Evaluate(retryContext, operationContext);
			if (basePolicyResult != null)
			{
				return basePolicyResult;
			}
			return null;
		}

		private void LogRetryContext(OperationContext operationContext)
		{
			ILogger logger = _logger;
			var lastResult = operationContext?.LastResult;
			if (lastResult != null)
			{
				logger = _logger
					.ForContext("HttpStatusCode", lastResult.HttpStatusCode)
					.ForContext("ServiceRequestID", lastResult.ServiceRequestID)
					.ForContext("ServiceErrorCode", lastResult.ErrorCode)
					.ForContext("ServiceErrorMessage", lastResult.ExtendedErrorInformation?.ErrorMessage)
					.ForContext("Exception", lastResult.Exception)
					.ForContext("DurationInMs", (long) (lastResult.EndTime - lastResult.StartTime).Duration().TotalMilliseconds);
			}
			logger.Error("Request to Azure Storage service failed and will NOT be retried.");
		}
	}
}
