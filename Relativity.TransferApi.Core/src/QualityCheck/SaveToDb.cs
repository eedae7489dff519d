/*
 * Terminal consume stage that accepts each record and completes immediately without storing or
 * inspecting it.
 */
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class SaveToDb : IConsumeFunction<QualityCheckRecord>
	{
		public Task ExecuteAsync(QualityCheckRecord input, CancellationToken token)
		{
			return Task.CompletedTask;
		}
	}
}
