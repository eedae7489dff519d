using JetBrains.Annotations;
using Serilog;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Azure.Interfaces.Transfer;
using CallaRo.Azure.Pipelines.Common.Validators.Factories;
using CallaRo.Azure.Pipelines.Steps;
using CallaRo.Core.Transfer.Job;

namespace CallaRo.Azure.Pipelines.Resolvers
{
	/// <summary>
	/// Builds the cloud upload pipeline: register the job, upload, then summarize.
	/// </summary>
	internal class CloudUploadStepResolver : StepResolverBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudUploadStepResolver"/> class.
        /// </summary>
        /// <param name="request">Cloud upload request.</param>
        /// <param name="transferServiceConnector">Relativity Transfer Service connector.</param>
        /// <param name="transferJobSummarizer">The job summarizer.</param>
        /// <param name="logger">Logger.</param>
        internal CloudUploadStepResolver(
            [NotNull] CloudUploadRequest request,
            [NotNull] ITransferServiceConnector transferServiceConnector,
            [NotNull] ITransferJobSummarizer transferJobSummarizer,
            [NotNull] ILogger logger)
        {
            // Registration comes first, and its validator factory checks for an existing upload
            // job before the upload runs.
            AddStep(() => new RegisterCloudUploadJobStep(request, transferServiceConnector, new ExistingUploadJobValidatorFactory(), logger));
			AddStep(() => new CloudUploadStep(request.TransferJobId, transferServiceConnector, logger));
			// Summarization must come last because it requires the transfer result set by the
			// earlier steps.
			AddStep(() => new SummarizeTransferStep(request.TransferJobId, transferJobSummarizer, logger));
        }
    }
}
