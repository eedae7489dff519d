using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.QualityCheck;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.QualityCheck
{
	internal interface IQualityCheckPipeline
	{
		/// <summary>
		/// Takes no token, unlike ExecuteAsync.
		/// </summary>
		Task InitAsync();
		/// <summary>
		/// This token is per run; the factory took another one at creation.
		/// </summary>
		Task<QualityCheckResult> ExecuteAsync(CancellationToken token);
	}
}
