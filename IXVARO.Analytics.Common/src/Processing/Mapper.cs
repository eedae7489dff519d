/*
 * Transforms items in parallel and adds a success or error Result for each one to Output. Items
 * come from a BlockingCollection of Result items, or from a plain sequence that a fill task copies
 * into an internal bounded collection. BeginProcessing runs the loops on one outer task and
 * completes Output when they all end, so a concurrent consumer's enumeration finishes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace IXVARO.Analytics.Common.Processing
{
	public class Mapper<TInput, TOutput>
	{
		#region Fields

		// input
		private readonly IEnumerable<TInput> _rawInput;
		private readonly BlockingCollection<Result<TInput>> _input;
		private readonly Func<TInput, TOutput> _transform;
		private readonly Func<TInput, Exception, bool> _errorHandler;

		// processing
		private readonly CancellationToken _cancellationToken;
		private readonly Int32 _maxConcurrency;
		private readonly Int32 _outputBufferCapacity;

		// output
		private readonly BlockingCollection<Result<TOutput>> _output = new BlockingCollection<Result<TOutput>>();

		private Task _task;

		#endregion


		#region Constructors

		public Mapper(
			IEnumerable<TInput> input,
			Func<TInput, TOutput> transform,
			Func<TInput, Exception, bool> errorHandler = null,
			ConcurrencyOptions concurrencyOptions = null)
			: this(transform, errorHandler, concurrencyOptions)
		{
			_rawInput = input;
			// Runs after the chained constructor, so the configured capacity is already set;
			// BlockingCollection rejects a capacity below one.
			_input = new BlockingCollection<Result<TInput>>(_outputBufferCapacity);
		}

		public Mapper(
			BlockingCollection<Result<TInput>> input,
			Func<TInput, TOutput> transform,
			Func<TInput, Exception, bool> errorHandler = null,
			ConcurrencyOptions concurrencyOptions = null)
			: this(transform, errorHandler, concurrencyOptions)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			_input = input;
		}


		Mapper(
			Func<TInput, TOutput> transform,
			Func<TInput, Exception, bool> errorHandler,
			ConcurrencyOptions concurrencyOptions)
		{
			if (transform == null)
			{
				throw new ArgumentNullException(nameof(transform));
			}

			if (concurrencyOptions == null)
			{
				concurrencyOptions = new ConcurrencyOptions();
			}

			_transform = transform;
			_cancellationToken = concurrencyOptions.CancellationToken;
			_maxConcurrency = concurrencyOptions.MaxDegreeOfParallelism;
			_outputBufferCapacity = concurrencyOptions.OutputBufferCapacity;
			_errorHandler = errorHandler;
			// Bounded by the same capacity: once Output is full, Add blocks until the consumer
			// takes items, so Output must be read while processing runs.
			_output = new BlockingCollection<Result<TOutput>>(_outputBufferCapacity);
		}

		#endregion

		public BlockingCollection<Result<TOutput>> Output
		{
			get
			{
				// Once the task has been canceled, reading Output throws instead of returning a
				// partly filled collection.
				if (IsCanceled)
				{
					throw new InvalidOperationException("Operation was canceled");
				}

				return _output;
			}
		}

		public bool IsCanceled => _task != null && _task.IsCanceled;


		public Task BeginProcessing()
		{
			var task = new Task(ProcessData, _cancellationToken, TaskCreationOptions.LongRunning);

			if (Interlocked.Exchange(ref _task, task) != null)
			{
				throw new InvalidOperationException("Operation cannot be performed after execution begins.");
			}

			try
			{
				_task.Start();
			}
			catch (InvalidOperationException)
			{
			}

			return _task;
		}

		private void ProcessData()
		{
			var threads = new List<Task>();

			if (_rawInput != null)
			{
				threads.Add(Task.Factory.StartNew(FillBlockingCollection, TaskCreationOptions.LongRunning));
			}

			try
			{
				for (int i = 0; i < _maxConcurrency; i++)
				{
					threads.Add(Task.Factory.StartNew(ProcessLoop, _cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default));
				}

				Task.WaitAll(threads.ToArray());
			}
			catch (AggregateException) when (_cancellationToken.IsCancellationRequested)
			{
				// Turns a wait that failed under cancellation into OperationCanceledException so
				// the task ends canceled; other failures propagate and fault it.
				_cancellationToken.ThrowIfCancellationRequested();
			}
			finally
			{
				// Runs on every exit path so Output consumers stop waiting; the task is not yet
				// marked canceled at this point, so the getter does not throw.
				Output.CompleteAdding();
			}
		}

		private void FillBlockingCollection()
		{
			try
			{
				foreach (var next in _rawInput)
				{
					_cancellationToken.ThrowIfCancellationRequested();
					_input.Add(new Result<TInput>(next), _cancellationToken);
				}
			}
			finally
			{
				// Completing in finally lets the worker loops finish even when enumerating the
				// source throws or is canceled.
				_input.CompleteAdding();
			}
		}

		private void ProcessLoop()
		{
			foreach (var result in _input.GetConsumingEnumerable(_cancellationToken))
			{
				_cancellationToken.ThrowIfCancellationRequested();

				if (result.IsFaulted)
				{
					// Faulted inputs pass through as faulted outputs and keep their error for the
					// consumer.
					Output.Add(new Result<TOutput>(result.Error));
					continue;
				}

				try
				{
					Output.Add(new Result<TOutput>(_transform(result.Value)), _cancellationToken);
				}
				catch (Exception exception)
				{
					// A handler that returns true drops the item from Output; otherwise the
					// exception travels downstream as a faulted Result.
					if (_errorHandler == null || !_errorHandler(result.Value, exception))
					{
						Output.Add(new Result<TOutput>(exception), _cancellationToken);
					}
				}
			}
		}
	}
}
