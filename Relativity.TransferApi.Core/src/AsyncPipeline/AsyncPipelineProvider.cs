/*
 * Fluent builder that chains pipeline stages, linking each new stage to the one added just before
 * it: a producer, then process or transform stages, then a consumer. Each step returns the builder
 * interface for the next step, so calls go Produce, Process or Transform, Consume, a cancellation
 * choice, then Build. Build hands the collected stages and the token to a new AsyncPipeline.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	internal class AsyncPipelineProvider :
		IAsyncPipelineProvider,
		IPipelineInputBuilder,
		IPipelineOperationsBuilder,
		IPipelineCancellationBuilder,
		IPipelineBuilder
	{
		/// <summary>
		/// Top of the stack is always the most recently added stage, which GetPrecedingStage peeks
		/// to link the next one.
		/// </summary>
		private readonly Stack<IAsyncStage> _pipeline;
		/// <summary>
		/// Stays None unless WithCancellation is called; WithoutCancellation leaves it unchanged.
		/// </summary>
		private CancellationToken _cancellationToken = CancellationToken.None;

		private AsyncPipelineProvider()
		{
			_pipeline = new Stack<IAsyncStage>();
		}

		/// <summary>
		/// Each access creates a fresh builder, so separate pipelines never share stages.
		/// </summary>
		public static IPipelineInputBuilder Pipeline => new AsyncPipelineProvider();

		IPipelineOperationsBuilder IPipelineInputBuilder.Produce<TIn>(IPullFunction<TIn> input, int bufferCapacity)
		{
			var initialStage = new InitialStage<TIn>(input, bufferCapacity);
			_pipeline.Push(initialStage);
			return this;
		}

		public IPipelineOperationsBuilder Process<TIn>(IProcessFunction<TIn> processFunction, int bufferCapacity)
		{
			var processStage = new ProcessStage<TIn>(GetPrecedingStage<TIn>(), processFunction, bufferCapacity);
			_pipeline.Push(processStage);
			return this;
		}

		public IPipelineOperationsBuilder Transform<TIn, TOut>(ITransformFunction<TIn, TOut> transformFunction, int bufferCapacity)
		{
			var transformStage = new TransformStage<TIn, TOut>(GetPrecedingStage<TIn>(), transformFunction, bufferCapacity);
			_pipeline.Push(transformStage);
			return this;
		}

		public IPipelineCancellationBuilder Consume<TIn>(IConsumeFunction<TIn> consumeFunction)
		{
			var finalizeStage = new FinalizeStage<TIn>(GetPrecedingStage<TIn>(), consumeFunction);
			_pipeline.Push(finalizeStage);
			return this;
		}

		public IPipelineBuilder WithCancellation(CancellationToken token)
		{
			_cancellationToken = token;
			return this;
		}

		public IPipelineBuilder WithoutCancellation() => this;

		public IAsyncPipeline Build() =>
			new AsyncPipeline(_pipeline, _cancellationToken);

		/// <summary>
		/// Peek throws InvalidOperationException on an empty stack; if the previous stage outputs
		/// string but the new stage expects int, the cast gives null and the error below is raised.
		/// </summary>
		private IOutputAsyncStage<TIn> GetPrecedingStage<TIn>() =>
			_pipeline.Peek() as IOutputAsyncStage<TIn> ??
			throw new InvalidOperationException($"Output type from preceding stage is different than expected input type {typeof(TIn)} of stage to be linked to the pipeline.");
	}
}
