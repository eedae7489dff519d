using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="TransferResultEvent"/> object.
	/// </summary>
	internal class TransferResultEventProducer : EventProducerBase
	{
		/// <summary>
		/// Creates new instance of this event producer using a successful transfer result.
		/// </summary>
		/// <param name="transferResult">Transfer result object retrieved after transfer has been finished.</param>
		/// <param name="timestamps">Allows to write transfer start and end UTC timestamps.</param>
		/// <param name="failureCategoryRepository">
		/// Failure category repository contains transfer failure (<see cref="IEmptyTransferResult.WithFailure"/>) category (<see cref="FailureCategory"/>).
		/// Failure category is calculated before disposing the object. This object allows DI container to propagate calculated category around the app.
		/// </param>
		/// <param name="logger">General purpose logger.</param>
		public TransferResultEventProducer(
			TransferResult transferResult,
			ITimestampsRepository timestamps,
			IFailureCategoryRepository failureCategoryRepository,
			ILogger logger)
		{
			// The category must already be stored in the repository; start and end times are read
			// now, when the producer is built.
			var failureCategory = failureCategoryRepository.FailureCategory;
			EventProducer = Observable.Return(new TransferResultEvent(
												  transferResult, timestamps.StartTime, timestamps.EndTime, failureCategory));
			// Logs only when a failure category exists.
			LogFailure(logger, failureCategory);
		}

		/// <summary>
		/// Creates new instance of this event producer using a failed transfer result.
		/// </summary>
		/// <param name="correlationId">Unique transfer activity identity.</param>
		/// <param name="timestamp">UTC timestamp available.</param>
		/// <param name="exception">Exception that has broken off the transfer operation.</param>
		/// <param name="timestamps">Allows to write transfer start and end UTC timestamps.</param>
		/// <param name="failureClassifier">Uses exception to determine the details of the failure.</param>
		/// <param name="logger">General purpose logger.</param>
		public TransferResultEventProducer(
			Guid correlationId,
			DateTime timestamp,
			Exception exception,
			ITimestampsRepository timestamps,
			IFailureClassifier failureClassifier,
			ILogger logger)
		{
			// Category comes from classifying the exception; the start and end timestamps still
			// come from the repository.
			var failureCategory = failureClassifier.GetFailureCategory(exception);
			EventProducer = Observable.Return(new TransferResultEvent(
												  correlationId,
												  timestamp,
												  timestamps.StartTime,
												  timestamps.EndTime,
												  exception,
												  failureCategory));
			LogFailure(logger, failureCategory);
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }

		/// <summary>
		/// A null category skips logging. The string form is logged without destructuring.
		/// </summary>
		private static void LogFailure(ILogger logger, FailureCategory? failureCategory)
		{
			if (failureCategory != null)
			{
				logger
					.ForContext(LoggerProperty.ResultsFailureCategory, failureCategory.ToString(), false)
					.Information("Transfer failure has been categorized.");
			}
		}
	}
}
