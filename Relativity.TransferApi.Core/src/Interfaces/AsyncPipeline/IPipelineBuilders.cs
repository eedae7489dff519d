using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// The steps of the fluent pipeline builder, in the order they must be called: Produce, then
	/// Process/Transform, then Consume, then the cancellation choice, then Build.
	/// </summary>
	internal interface IAsyncPipelineProvider
	{
	}

	internal interface IPipelineInputBuilder
	{
		IPipelineOperationsBuilder Produce<TIn>(IPullFunction<TIn> input, int bufferCapacity);
	}

	internal interface IPipelineOperationsBuilder
	{
		IPipelineOperationsBuilder Process<TIn>(IProcessFunction<TIn> processFunction, int bufferCapacity);

		IPipelineOperationsBuilder Transform<TIn, TOut>(ITransformFunction<TIn, TOut> transformFunction, int bufferCapacity);

		IPipelineCancellationBuilder Consume<TIn>(IConsumeFunction<TIn> consumeFunction);
	}

	internal interface IPipelineCancellationBuilder
	{
		IPipelineBuilder WithCancellation(CancellationToken token);

		IPipelineBuilder WithoutCancellation();
	}

	internal interface IPipelineBuilder
	{
		IAsyncPipeline Build();
	}
}
