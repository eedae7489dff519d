using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.QualityCheck;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.QualityCheck
{
	internal interface IQualityCheckResultVerification
	{
		/// <summary>
		/// Yields the same result type as the pipeline's ExecuteAsync.
		/// </summary>
		Task<QualityCheckResult> GetQualityCheckResultAsync(CancellationToken cancellationToken);
	}
}
