using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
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
	/// Responsible for producing <see cref="LegacyTransferResultEvent"/> object.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
		"Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyTransferResultEventProducer : EventProducerBase, ILegacyEventProducer
	{
		/// <summary>
		/// Creates new instance of this event producer using a successful transfer result.
		/// </summary>
		/// <param name="transferResult">Transfer result object retrieved after transfer has been finished.</param>
		/// <param name="failureCategoryRepository">
		/// Failure category repository contains transfer failure (<see cref="IEmptyTransferResult.WithFailure"/>) category (<see cref="FailureCategory"/>).
		/// Failure category is calculated before disposing the object. This object allows DI container to propagate calculated category around the app.
		/// </param>
		/// <param name="logger">General purpose logger.</param>
		public LegacyTransferResultEventProducer(
			TransferResult transferResult,
			IFailureCategoryRepository failureCategoryRepository,
			ILogger logger)
		{
			// The category is read from the repository, so it must already be set when this
			// producer is built.
			var failureCategory = failureCategoryRepository.FailureCategory;
			EventProducer = Observable.Return(new LegacyTransferResultEvent(transferResult, failureCategory));
			// Logs only when a category exists; a null category means nothing is logged.
			LogFailure(logger, failureCategory);
		}

		/// <summary>
		/// Creates new instance of this event producer using a failed transfer result.
		/// </summary>
		/// <param name="correlationId">Unique transfer activity identity.</param>
		/// <param name="timestamp">UTC timestamp available.</param>
		/// <param name="exception">Exception that has broken off the transfer operation.</param>
		/// <param name="failureClassifier">Uses exception to determine the details of the failure.</param>
		/// <param name="logger">General purpose logger.</param>
		public LegacyTransferResultEventProducer(
			Guid correlationId,
			DateTime timestamp,
			Exception exception,
			IFailureClassifier failureClassifier,
			ILogger logger)
		{
			// Failure path: the category is derived from the exception itself rather than read
			// from the repository.
			var failureCategory = failureClassifier.GetFailureCategory(exception);
			EventProducer = Observable.Return(new LegacyTransferResultEvent(
												  correlationId, timestamp, exception, failureCategory));
			LogFailure(logger, failureCategory);
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }

		/// <summary>
		/// A null category is treated as no failure to report. The category is logged as a scalar
		/// string property, not destructured.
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
