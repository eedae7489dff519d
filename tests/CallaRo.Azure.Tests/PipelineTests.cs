using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Pipelines;
using CallaRo.Azure.Pipelines.Resolvers;
using CallaRo.Azure.Pipelines.Steps;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.ProgressReporting;
using Serilog;
using Xunit;

namespace CallaRo.Azure.Tests
{
	public class PipelineTests
	{
		private static readonly ILogger Log = new LoggerConfiguration().CreateLogger();

		/// <summary>
		/// A visible step that throws at once, so the failure can be checked both in the thrown
		/// exception and in the step's reported state.
		/// </summary>
		private sealed class FailingStep : ShortRunningStep
		{
			public FailingStep(Guid id) : base(id, Log)
			{
			}

			public override string Name => "Failing";

			protected override bool IsVisible => true;

			protected override Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken) =>
				throw new InvalidOperationException("boom");
		}

		/// <summary>
		/// Steps run in the order they are added; with failFirst, the failing step comes before the
		/// synchronization step.
		/// </summary>
		private sealed class Resolver : StepResolverBase
		{
			public Resolver(Guid id, bool failFirst)
			{
				if (failFirst)
				{
					AddStep(() => new FailingStep(id));
				}

				AddStep(() => new SynchronizationStep(id, Log));
			}
		}

		private static async Task<List<StepProgress>> Run(bool failFirst, Func<Task<PipelinePayload>, Task> check)
		{
			var progress = new List<StepProgress>();
			using var pipeline = new PipelineFactory(new Resolver(Guid.NewGuid(), failFirst), Log).Create();
			// Subscribing before ExecuteAsync means no progress is missed; the lock is there
			// because reports can arrive from more than one step's stream.
			foreach (IObservable<StepProgress> steps in pipeline.StepObservables)
			{
				steps.Subscribe(p => { lock (progress) progress.Add(p); });
			}

			// check receives the task itself, so it can either await success or assert that it
			// throws.
			await check(pipeline.ExecuteAsync(new PipelinePayload()));
			return progress;
		}

		[Fact]
		public async Task StepsRunInOrderAndAFailingStepEndsTheJobWithAnAdaptedExceptionAndAFailedState()
		{
			List<StepProgress> ok = await Run(false, async t => Assert.NotNull(await t));
			// A step that succeeds reports exactly InQueue, InProgress and Completed, in that
			// order.
			Assert.Equal(new[] { TransferStepState.InQueue, TransferStepState.InProgress, TransferStepState.Completed }, ok.ConvertAll(p => p.State).ToArray());
			Assert.All(ok, p => Assert.Equal("Synchronization", p.Name));

			List<StepProgress> failed = await Run(true, async t =>
			{
				var e = await Assert.ThrowsAsync<TransferJobExecutionException>(() => t);
				// The step's own exception is kept as the inner exception.
				Assert.Equal("boom", e.InnerException.Message);
			});
			Assert.Contains(failed, p => p.Name == "Failing" && p.State == TransferStepState.Failed);
			// The step after the failing one never runs.
			Assert.DoesNotContain(failed, p => p.Name == "Synchronization" && p.State == TransferStepState.Completed);
		}
	}
}
