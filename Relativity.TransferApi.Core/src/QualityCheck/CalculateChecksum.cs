/*
 * Process stage of the source-side quality-check pipeline: it prefixes the record's AbsolutePath
 * with a fixed marker and returns the same record instance as an already completed task.
 */
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.Dto;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class CalculateChecksum : IProcessFunction<QualityCheckRecord>
	{
		public Task<QualityCheckRecord> ExecuteAsync(QualityCheckRecord item, CancellationToken token)
		{
			item.AbsolutePath = $"DEBUG {item.AbsolutePath}";
			return Task.FromResult(item);
		}
	}
}
