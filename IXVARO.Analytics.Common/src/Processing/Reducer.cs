/*
 * Runs one background pass over a blocking stream of Result<TInput>. Faulted items are stripped
 * out, and the clean items go to the partition function. Each partition is turned into one TOutput
 * by the transform and added to Output as a Result. BeginProcessing starts the single long-running
 * task, and Output is completed when that task ends, even on failure. The cancellation token
 * reaches every blocking read, add and loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Analytics.Common.Generic;

namespace IXVARO.Analytics.Common.Processing
{
    public class Reducer<TInput, TOutput>
    {
        /// <summary>
        /// Read through GetConsumingEnumerable, so processing waits until the producer calls
        /// CompleteAdding and the collection is empty.
        /// </summary>
        private readonly BlockingCollection<Result<TInput>> _input;
        private readonly BlockingCollection<Result<TOutput>> _output;
        private readonly Func<IEnumerable<TInput>, IEnumerable<IEnumerable<TInput>>> _partition;
        private readonly Func<IEnumerable<TInput>, TOutput> _transform;
        /// <summary>
        /// Gets default(TInput) and the item's exception. Returning true skips the error, and
        /// returning false records it for the final AggregateException.
        /// </summary>
        private readonly Func<TInput, Exception, bool> _errorHandler;
        private readonly CancellationToken _cancellationToken;
        private Task _task;

        public Reducer(BlockingCollection<Result<TInput>> input, Func<IEnumerable<TInput>, IEnumerable<IEnumerable<TInput>>> partition, Func<IEnumerable<TInput>, TOutput> transform,
                                   Action<Exception> errorHandler)
            : this(input, partition, transform, Wrap(errorHandler), CancellationToken.None) { }

        public Reducer(BlockingCollection<Result<TInput>> input, Func<IEnumerable<TInput>, IEnumerable<IEnumerable<TInput>>> partition, Func<IEnumerable<TInput>, TOutput> transform,
                                   Func<TInput, Exception, bool> errorHandler)
            : this(input, partition, transform, errorHandler, CancellationToken.None) { }

        /// <summary>
        /// A positive outputBufferLimit bounds Output, so Add blocks until a consumer takes items.
        /// Zero or a negative value means unbounded.
        /// </summary>
        public Reducer(BlockingCollection<Result<TInput>> input, Func<IEnumerable<TInput>, IEnumerable<IEnumerable<TInput>>> partition, Func<IEnumerable<TInput>, TOutput> transform,
                                   Action<Exception> errorHandler, CancellationToken cancellationToken, int outputBufferLimit = -1)
            : this(input, partition, transform, Wrap(errorHandler), cancellationToken, outputBufferLimit) { }

        public Reducer(BlockingCollection<Result<TInput>> input, Func<IEnumerable<TInput>, IEnumerable<IEnumerable<TInput>>> partition, Func<IEnumerable<TInput>, TOutput> transform,
                                   Func<TInput, Exception, bool> errorHandler, CancellationToken cancellationToken, int outputBufferLimit = -1)
        {
            if(input == null) throw new ArgumentNullException("input");
            if(partition == null) throw new ArgumentNullException("partition");
            if(transform == null) throw new ArgumentNullException("transform");
            _input = input;
            _partition = partition;
            _transform = transform;
            _errorHandler = errorHandler;
            _cancellationToken = cancellationToken;
            _output = outputBufferLimit > 0
                          ? new BlockingCollection<Result<TOutput>>(outputBufferLimit)
                          : new BlockingCollection<Result<TOutput>>();
        }

        /// <summary>
        /// The adapter always returns true, so each faulted input is reported to the Action and
        /// then skipped.
        /// </summary>
        private static Func<TInput, Exception, bool> Wrap(Action<Exception> errorHandler)
        {
            return (input, exception) =>

                {
                    errorHandler(exception);
                    return true;
                };
        }

        public BlockingCollection<Result<TOutput>> Output
        {
            get
            {
                if(IsCanceled) throw new InvalidOperationException("Operation was canceled");
                return _output;
            }
        }

        public bool IsCanceled
        {
            // Stays false until BeginProcessing has created the task.
            get { return (_task != null) && _task.IsCanceled; }
        }

        public Task BeginProcessing()
        {
            // If the token is already canceled, the task goes straight to Canceled and Start
            // throws InvalidOperationException, which is caught below.
            var current = new Task(ProcessData, _cancellationToken, TaskCreationOptions.LongRunning);
            // Only the first call finds a null task. A second call throws.
            if(Interlocked.Exchange(ref _task, current) != null)
            {
                throw new InvalidOperationException("Operation cannot be performed after execution begins.");
            }
            try
            {
                _task.Start();
            }
            catch(InvalidOperationException)
            {
                // This occurs if the task has already been canceled.
                // The canceled task is returned to the caller as is.
            }
            // An exception that escapes ProcessData faults the task, and an
            // OperationCanceledException for this token marks it Canceled.
            return _task;
        }

        private void ProcessData()
        {
            try
            {
                // Input is consumed lazily, as the partition function's result is enumerated.
                var partitions = PartitionInput();
                foreach (var partition in partitions)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // A transform failure becomes a faulted Result, so one bad partition does
                        // not stop later ones. Exceptions raised while the outer loop advances are
                        // outside this try and end processing.
                        _output.Add(new Result<TOutput>(_transform(partition)), _cancellationToken);
                    }
                    catch(Exception exception)
                    {
                        _output.Add(new Result<TOutput>(exception), _cancellationToken);
                    }
                }
            }
            finally
            {
                // Completing in finally lets consumers of Output finish even after an error or
                // cancellation.
                _output.CompleteAdding();
            }
        }

        private IEnumerable<IEnumerable<TInput>> PartitionInput()
        {
            var input = _input.GetConsumingEnumerable(_cancellationToken);
            var clean = StripErrors(input);
            return _partition(clean);
        }

        private IEnumerable<TInput> StripErrors(IEnumerable<Result<TInput>> input)
        {
            var errors = new List<Exception>();
            foreach (var item in input)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                if (item.IsFaulted)
                {
                    // For example, with a handler that returns false, three faulted inputs give
                    // three entries here.
                    if (_errorHandler != null && _errorHandler(default(TInput), item.Error)) continue;
                    errors.Add(item.Error);
                }
                else
                {
                    yield return item.Value;
                }
            }
            // Thrown only after the input is exhausted, once every clean item has been yielded.
            if (errors.Any()) throw new AggregateException(errors);
        }
    }

    /// <summary>
    /// A result is faulted exactly when its error is non-null. default(Result&lt;T&gt;) and
    /// Result(null exception) are both unfaulted and hold default(T).
    /// </summary>
    public struct Result<T>
    {
        private readonly T _value;
        private readonly Exception _error;

        private Result(T value, Exception error)
        {
            _value = value;
            _error = error;
        }

        public Result(T value) : this(value, null) { }

        public Result(Exception error) : this(default(T), error) { }

        public bool IsFaulted
        {
            get { return _error != null; }
        }

        public Exception Error
        {
            get { return _error; }
        }

        public T Value
        {
            get
            {
                if(IsFaulted) throw new InvalidOperationException("Cannot retrieve value of faulted operation");
                return _value;
            }
        }
    }
}
