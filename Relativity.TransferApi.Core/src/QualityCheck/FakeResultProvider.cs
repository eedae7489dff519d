/*
 * Result provider that asks nothing of the pipeline and returns a new QualityCheckResult, so every
 * counter reads zero.
 */
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class FakeResultProvider : IQualityCheckResultVerification
	{
		public async Task<QualityCheckResult> GetQualityCheckResultAsync(CancellationToken cancellationToken)
		{
			return await Task.FromResult(new QualityCheckResult()).ConfigureAwait(false);
		}
	}
}
