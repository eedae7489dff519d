/*
 * Builds a ready-to-run transfer pipeline: the resolver supplies the step types and instances, the
 * extension seeds a settings entry per step, and the built pipeline is wrapped together with the
 * step components so callers can observe their progress.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PipelineFramework.Builder;
using CallaRo.Azure.Interfaces.Pipelines;
using CallaRo.Azure.Pipelines.Common;
using CallaRo.Interfaces.ProgressReporting;
using Serilog;

namespace CallaRo.Azure.Pipelines
{
	[ExcludeFromCodeCoverage] // need to be tested via integration tests
	internal sealed class PipelineFactory : IPipelineFactory<PipelinePayload, StepProgress>
	{
		private readonly ILogger _logger;
		private readonly IPipelineStepsResolver<PipelinePayload, StepProgress> _pipelineStepsResolver;
		/// <summary>
		/// One settings map lives as long as the factory and is shared by every pipeline it
		/// creates; entries added by an earlier Create are reused, not replaced.
		/// </summary>
		private readonly IDictionary<string, IDictionary<string, string>> _settings;

		public PipelineFactory(IPipelineStepsResolver<PipelinePayload, StepProgress> pipelineStepsResolver, ILogger logger)
		{
			_pipelineStepsResolver = pipelineStepsResolver;
			_logger = logger;

			_settings = new Dictionary<string, IDictionary<string, string>>();
		}

		public ITransferJobPipeline<PipelinePayload, StepProgress> Create()
		{
			var pipeline = PipelineBuilder<PipelinePayload>
			    .InitializeAsyncPipeline(new StepExecutionStatusReceiver(_logger))
			    .AddStepsAndInitializeSettings(_pipelineStepsResolver.StepsTypes, _settings)
			    .WithComponentResolver(_pipelineStepsResolver)
			    .WithSettings(_settings)
			    .Build();

			return new TransferJobPipeline<StepProgress>(pipeline, _pipelineStepsResolver.Components, _logger);
		}
	}
}
