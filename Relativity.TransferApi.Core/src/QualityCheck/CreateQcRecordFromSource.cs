/*
 * Source-side transform that wraps each enumerated node in a quality-check record carrying only
 * its path; every record gets the same fixed Id, and the other fields stay at their defaults.
 */
using Relativity.DataTransfer.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class CreateQcRecordFromSource : ITransformFunction<INode, QualityCheckRecord>
	{
		public Task<QualityCheckRecord> ExecuteAsync(INode item, CancellationToken token)
		{
			return Task.FromResult(new QualityCheckRecord("dummyKey")
			{
				AbsolutePath = item.AbsolutePath
			});
		}
	}
}
