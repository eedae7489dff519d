/*
 * Removes transfer journals after a job: first the job's own journal, only when the job ended
 * completed, then every journal older than the retention window whatever the outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Core.Extensions;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting.JobStates;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Journal;
using Serilog;

namespace CallaRo.Azure.Pipelines.Steps
{
	internal sealed class CleanUpStep : ShortRunningStep
	{
		private readonly IJournalStorageCleaner _journalCleaner;

		/// <summary>
		/// With 28 days, a run at noon UTC on day 30 deletes journals older than noon UTC on day 2.
		/// </summary>
		private const int _RETENTION_IN_DAYS = 28;

		public CleanUpStep(Guid transferJobId, IJournalStorageCleaner journalCleaner, ILogger logger) : base(transferJobId, logger)
		{
			_journalCleaner = journalCleaner;
		}

		public override string Name => "Clean up";

		protected override Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken)
		{
			try
			{
				// Delete journal only if transfer job was completed.
				if (payload.TransferResult?.State is TransferJobCompleted)
				{
					_journalCleaner.DeleteJournal(TransferJobId);
				}

				_journalCleaner.DeleteJournalsOlderThan(DateTime.UtcNow.AddDays(-_RETENTION_IN_DAYS));
			}
			catch (JournalException journalException)
			{
				Logger.Error(journalException, "Failed to clean up journal.");
				// Rethrown after logging, so a journal failure still fails the step.
				throw;
			}

			return Task.FromResult(payload);
		}

		protected override void Validate(PipelinePayload payload)
		{
			base.Validate(payload);
			// Rejects a payload without a TransferResult, so an earlier step has to set it before
			// this one runs.
			payload.TransferResult.RequireNonNull(nameof(payload.TransferResult));
		}
	}
}
