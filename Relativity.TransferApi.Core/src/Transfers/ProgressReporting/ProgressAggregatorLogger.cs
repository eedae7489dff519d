/*
 * Logs failed and skipped items while capping their volume. Until the counted occurrences reach
 * failedOrSkippedLogCount, each item is logged in full. After that, an item is logged only if its
 * exception type has not been seen, and its occurrence is also tallied per type. When the
 * observable passed to the constructor completes, a summary is written: one warning per over-limit
 * type and one for reports with no exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class ProgressAggregatorLogger : IProgressAggregatorLogger
	{
		private readonly uint _failedOrSkippedLogCount;

		private readonly string _limitExceededLogMsg;

		private readonly ILogger _logger;

		private readonly IDictionary<Type, int> _allExceptions = new Dictionary<Type, int>();

		private readonly IDictionary<Type, int> _exceptionsAboveLimit = new Dictionary<Type, int>();

		private int _nullExceptionCounter;

		public ProgressAggregatorLogger(ILogger logger, IObservable<TransferProgress> transfer, uint failedOrSkippedLogCount)
		{
			_logger = logger;
			_failedOrSkippedLogCount = failedOrSkippedLogCount;
			// The limit value is fixed into this message once, at construction.
			_limitExceededLogMsg = $"It hasn't been logged, because limit for log events originated from failed or skipped items has already been exceeded (limit = {_failedOrSkippedLogCount}).";
			// Values are ignored; only completion matters, which triggers the summary.
			transfer.Subscribe(delegate
			{
			}, OnTransferCompleted);
		}

		public void LogStatisticsError(Exception exception)
		{
			_logger.Error(exception, "Unknown exception occurred in progress reporting.");
		}

		public void LogItemReportingError(Exception exception, TransferProgress transferProgress)
		{
			// Source and destination paths are attached through WithSensitiveData rather than as
			// plain properties.
			_logger.WithSensitiveData(LoggerProperty.Source, transferProgress.Source.AbsolutePath).WithSensitiveData(LoggerProperty.Destination, transferProgress.Destination.AbsolutePath).Error(exception, "Unknown exception occurred when reporting an item");
		}

		public void LogItemNotTransferred(TransferElementState transferElementState, string reason)
		{
			// Example with a limit of 3: the first three calls see totals of 0, 1 and 2, all below
			// 3, and log fully; the fourth sees 3 and logs only a new exception type.
			if (IsLimitNotExceeded())
			{
				Log(transferElementState, reason);
			}
			else
			{
				LogIfUnique(transferElementState, reason);
				CountOccurrenceAboveLimit(transferElementState.Exception);
			}
			// Every call is counted, whichever branch ran, so the limit check sees the running
			// total.
			CountOccurrence(transferElementState.Exception);
		}

		public void LogTotalNumberOfItems(long succeededItemsCount, long failedItemsCount, long skippedItemsCount)
		{
			_logger.ForContext(LoggerProperty.SucceededCount, succeededItemsCount).ForContext(LoggerProperty.FailedCount, failedItemsCount).ForContext(LoggerProperty.SkippedCount, skippedItemsCount)
				.ForContext(LoggerProperty.Type, "ProgressAggregatorLogger")
				.Information("Total number of items (events) reported by TAPI to the client.");
		}

		private void OnTransferCompleted()
		{
			foreach (KeyValuePair<Type, int> exceptionAboveLimit in _exceptionsAboveLimit)
			{
				Type key = exceptionAboveLimit.Key;
				int value = exceptionAboveLimit.Value;
				// Each type's count covers only occurrences after the limit was reached.
				_logger.ForContext(LoggerProperty.ExceptionType, key).ForContext(LoggerProperty.ExceptionCount, value).Warning($"{key} was the reason why an item was not transferred {value} times (above limit). {_limitExceededLogMsg}");
			}
			if (_nullExceptionCounter > 0)
			{
				_logger.Warning($"There was {_nullExceptionCounter} reports with no reason why an item was not transferred. {_limitExceededLogMsg}");
			}
		}

		private bool IsLimitNotExceeded()
		{
			// Reports with no exception count toward the limit through their separate counter.
			return _allExceptions.Values.Sum() + _nullExceptionCounter < _failedOrSkippedLogCount;
		}

		private void LogIfUnique(TransferElementState transferElementState, string reason)
		{
			Type key = transferElementState.Exception.GetType();
			if (!_allExceptions.ContainsKey(key))
			{
				Log(transferElementState, reason);
			}
		}

		private void Log(TransferElementState transferElementState, string message)
		{
			_logger.WithSensitiveData(LoggerProperty.Source, transferElementState.Source).WithSensitiveData(LoggerProperty.Destination, transferElementState.Destination).Warning(transferElementState.Exception, message);
		}

		private void CountOccurrence(Exception exception)
		{
			CountOccurrence(_allExceptions, exception);
		}

		private void CountOccurrenceAboveLimit(Exception exception)
		{
			CountOccurrence(_exceptionsAboveLimit, exception);
		}

		private void CountOccurrence(IDictionary<Type, int> dictionary, Exception exception)
		{
			if (exception == null)
			{
				// Null exceptions go to one shared counter instead of the given dictionary.
				_nullExceptionCounter++;
				return;
			}
			Type type = exception.GetType();
			if (dictionary.ContainsKey(type))
			{
				dictionary[type]++;
			}
			else
			{
				dictionary[type] = 1;
			}
		}
	}
}
