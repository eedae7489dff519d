/*
 * Runs a quality check in two steps: the wrapped pipeline first, then the result verification.
 * ExecuteAsync asks for the result only after the pipeline's ExecuteAsync completes, so a pipeline
 * exception propagates and no result is fetched.
 */
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class QualityCheckPipeline : IQualityCheckPipeline
	{
		private readonly IAsyncPipeline _asyncPipeline;
		private readonly IQualityCheckResultVerification _qualityCheckResultVerification;

		public QualityCheckPipeline(IAsyncPipeline asyncPipeline, IQualityCheckResultVerification qualityCheckResultVerification)
		{
			_asyncPipeline = asyncPipeline;
			_qualityCheckResultVerification = qualityCheckResultVerification;
		}

		public async Task InitAsync()
		{
			await _asyncPipeline.InitAsync().ConfigureAwait(false);
		}

		public async Task<QualityCheckResult> ExecuteAsync(CancellationToken token)
		{
			// The token is not passed to the pipeline; it is used only for the result verification
			// call.
			await _asyncPipeline.ExecuteAsync().ConfigureAwait(false);
			return await _qualityCheckResultVerification.GetQualityCheckResultAsync(token).ConfigureAwait(false);
		}
	}
}
