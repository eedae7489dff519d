/*
 * Transform stage whose output type equals its input type, built from a process function and
 * linked like any transform.
 */
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	internal sealed class ProcessStage<TIn> : TransformStage<TIn, TIn>
	{
		public ProcessStage(IOutputAsyncStage<TIn> input, IProcessFunction<TIn> processFunction, int bufferCapacity) :
			base(input, processFunction, bufferCapacity)
		{
		}
	}
}
