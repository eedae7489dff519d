/*
 * Base for pipeline steps that run one transfer stage and publish StepProgress records to
 * observers. Callers call Initialize, which posts InQueue at 0%, and then ExecuteAsync.
 * ExecuteAsync validates the payload, runs PreExecuteAsync and then ExecuteImplAsync, posts Failed
 * on any exception, and always completes the stream. Derived steps supply the name, the two
 * execution hooks and any extra validation. They can also change the type and visibility stamped
 * on every record.
 */
using JetBrains.Annotations;
using CallaRo.Interfaces.ProgressReporting;
using Serilog;
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using PipelineFramework.Abstractions;
using CallaRo.Azure.Interfaces.Pipelines;

namespace CallaRo.Azure.Pipelines.Steps
{
	internal abstract class StepBase : IPipelineStep<PipelinePayload, StepProgress>
	{
		[PublicAPI]
		public Guid TransferJobId { get; }

		protected SubjectBase<StepProgress> Progress { get; }

		protected ILogger Logger { get; }

		/// <summary>
		/// This is the percentage carried by the Failed record. It stays 0 until a derived step
		/// updates it: a step that last reported 40 and then throws emits Failed at 40.
		/// </summary>
		protected float LastProgress { get; set; }

		protected virtual bool IsVisible => false;

		protected virtual StepType StepType => StepType.Internal;

		protected StepBase(Guid transferJobId, ILogger logger)
		{
			TransferJobId = transferJobId;
			Logger = logger;
			// A replay subject of size one lets an observer that subscribes late still receive the
			// most recent state, such as InQueue or Failed.
			Progress = CreateProgressSubject();
		}

		public abstract string Name { get; }

		public async Task<PipelinePayload> ExecuteAsync(PipelinePayload payload, CancellationToken cancellationToken)
		{
			// Validation runs before the try block. A rejected payload therefore throws with no
			// Failed record and without completing the progress stream.
			Validate(payload);

			try
			{
				await PreExecuteAsync(payload, cancellationToken).ConfigureAwait(false);
				payload = await ExecuteImplAsync(payload, cancellationToken).ConfigureAwait(false);
			}
			catch
			{
				Progress.OnNext(CreateProgress(LastProgress, TransferStepState.Failed));

				throw;
			}
			finally
			{
				// Completion runs on both success and failure, so observers always see the stream
				// end once execution gets past validation. Any OnNext sent to the completed
				// subject after this point is ignored.
				Progress.OnCompleted();
			}

			return payload;
		}

		public virtual void Initialize(System.Collections.Generic.IDictionary<string, string> settings)
		{
			Progress.OnNext(CreateProgress(0f, TransferStepState.InQueue));
		}

		public virtual IDisposable Subscribe(IObserver<StepProgress> observer)
		{
			return Progress.Subscribe(observer);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Protected implementation of Dispose pattern.
		/// </summary>
		/// <param name="disposing">
		/// <see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Progress.Dispose();
			}
		}

		protected virtual void Validate(PipelinePayload payload)
		{
			if (payload == null)
			{
				throw new ArgumentNullException(nameof(payload));
			}
		}

		protected StepProgress CreateProgress(float percentageProgress, TransferStepState state)
		{
			// This reads the virtual StepType and IsVisible, so a subclass override changes every
			// record the step emits, including InQueue and Failed.
			return new StepProgress(TransferJobId,Name, percentageProgress, state, StepType, IsVisible);
		}

		private static ReplaySubject<StepProgress> CreateProgressSubject()
		{
			return new ReplaySubject<StepProgress>(bufferSize: 1);
		}

		protected abstract Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken);

		protected abstract Task PreExecuteAsync(PipelinePayload payload, CancellationToken cancellationToken);
	}
}
