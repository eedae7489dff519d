/*
 * Replaces the payload's transfer result with the summary from the injected summarizer, so it must
 * run after a step that has already filled in TransferResult. The work is synchronous, and
 * ExecuteImplAsync posts no progress of its own.
 */
using JetBrains.Annotations;
using CallaRo.Core.Extensions;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Transfer;
using Serilog;

namespace CallaRo.Azure.Pipelines.Steps
{
	internal sealed class SummarizeTransferStep : ShortRunningStep
	{
		private readonly ITransferJobSummarizer _transferJobSummarizer;

		public SummarizeTransferStep(
			Guid transferJobId,
			ITransferJobSummarizer transferJobSummarizer,
			ILogger logger)
			: base(transferJobId, logger)
		{
			_transferJobSummarizer = transferJobSummarizer;
		}

		[PublicAPI]
		public override string Name => "Summarization";


		protected override Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken)
		{
			// The summarizer's return value replaces the previous result on the payload, so later
			// steps see only the summary.
			payload.TransferResult = _transferJobSummarizer.Summarize(payload.TransferResult);

			return Task.FromResult(payload);
		}

		protected override void Validate(PipelinePayload payload)
		{
			base.Validate(payload);

			// A null TransferResult fails here, before any execution hook runs.
			ObjectAssertions.RequireNonNull(payload.TransferResult, nameof(payload.TransferResult));
		}
	}
}
