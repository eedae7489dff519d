/*
 * Runs an action on every value taken from a BlockingCollection of Result items, using parallel
 * loops on one outer task started by BeginProcessing; its input type matches Mapper's Output. Each
 * loop collects the errors the handler does not claim and throws them together once the input is
 * completed and drained. Cancellation ends the task as canceled, and other errors end it as
 * faulted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace IXVARO.Analytics.Common.Processing
{
	public class Iterator<TInput>
	{
		private readonly BlockingCollection<Result<TInput>> _input;
		private readonly Action<TInput> _operation;
		private readonly Func<TInput, Exception, bool> _errorHandler;

		private readonly CancellationToken _cancellationToken;
		private readonly Int32 _maxDegreeOfParallelism;

		private Task _task;


		#region Constructor

		public Iterator(
			BlockingCollection<Result<TInput>> input,
			Action<TInput> operation,
			Action<Exception> errorHandler,
			ConcurrencyOptions concurrencyOptions)
			: this(input, operation, Wrap(errorHandler), concurrencyOptions) { }

		public Iterator(
			BlockingCollection<Result<TInput>> input,
			Action<TInput> operation,
			Func<TInput, Exception, Boolean> errorHandler = null,
			ConcurrencyOptions concurrencyOptions = null)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}
			if (operation == null)
			{
				throw new ArgumentNullException(nameof(operation));
			}

			if (concurrencyOptions == null)
			{
				concurrencyOptions = new ConcurrencyOptions();
			}

			_input = input;
			_operation = operation;

			_errorHandler = errorHandler;

			_cancellationToken = concurrencyOptions.CancellationToken;
			_maxDegreeOfParallelism = concurrencyOptions.MaxDegreeOfParallelism;
		}

		/// <summary>
		/// Adapts a plain callback into the handler form by always reporting the error as handled,
		/// so such errors are never aggregated.
		/// </summary>
		private static Func<TInput, Exception, bool> Wrap(Action<Exception> errorHandler)
		{
			return (input, exception) =>
			{
				errorHandler(exception);
				return true;
			};
		}
		#endregion

		public bool IsCanceled => _task != null && _task.IsCanceled;


		public Task BeginProcessing()
		{
			var task = new Task(ProcessData, _cancellationToken, TaskCreationOptions.LongRunning);

			// Only the first call stores its task, and any later call throws, so processing runs
			// once per instance.
			if (Interlocked.Exchange(ref _task, task) != null)
			{
				throw new InvalidOperationException("Operation cannot be performed after execution begins.");
			}

			try
			{
				// If the token is already canceled, the task is created canceled and Start throws;
				// the catch lets the caller receive that canceled task instead.
				_task.Start();
			}
			catch (InvalidOperationException)
			{
			}

			return _task;
		}


		private void ProcessData()
		{
			var threads = new Task[_maxDegreeOfParallelism];

			for (int i = 0; i < _maxDegreeOfParallelism; i++)
			{
				threads[i] = Task.Factory.StartNew(ProcessLoop, _cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			}

			try
			{
				Task.WaitAll(threads);
			}
			catch (AggregateException) when (threads.All(t => !t.IsFaulted))
			{
				// Reached only when no loop faulted, so every failure was cancellation; rethrowing
				// as OperationCanceledException marks the outer task canceled rather than faulted.
				throw new OperationCanceledException(_cancellationToken);
			}
		}

		private void ProcessLoop()
		{
			var exceptions = new List<Exception>();

			// The enumeration ends only after the producer calls CompleteAdding and the collection
			// is empty; without that call, each loop blocks until cancellation.
			foreach (var result in _input.GetConsumingEnumerable(_cancellationToken))
			{
				_cancellationToken.ThrowIfCancellationRequested();

				if (result.IsFaulted)
				{
					// A faulted input has no value, so the handler receives default(TInput)
					// together with the error.
					if (_errorHandler != null && _errorHandler(default(TInput), result.Error))
					{
						// The error got handled, we can stop processing
						// this iteration.
						continue;
					}

					// If we are not handling errors in a special way,
					// just aggregate for later
					exceptions.Add(result.Error);
					continue;
				}

				try
				{
					_operation(result.Value);
				}
				catch (Exception exception)
				{
					if (_errorHandler == null || !_errorHandler(result.Value, exception))
					{
						// We are not handling the error in any special
						// way, just aggregate for later
						exceptions.Add(exception);
					}
				}
			}

			if (exceptions.Any())
			{
				throw new AggregateException(exceptions);
			}
		}
	}
}
