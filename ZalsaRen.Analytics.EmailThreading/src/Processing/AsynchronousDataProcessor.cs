/*
 * Runs a transform over every item of an input blocking collection on several long-running worker
 * tasks, each adding its results to a shared output collection. BeginProcessing starts one
 * coordinating task, which waits on the workers, restarts any that fault, and gathers their
 * exceptions. When every worker has ended without fault, the output is marked complete and any
 * gathered errors are rethrown as one AggregateException. Workers only end once the input is
 * marked complete for adding and drained, so the caller must complete the input for processing to
 * finish. Results are added in whatever order the workers finish, not in input order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalsaRen.Analytics.EmailThreading.Processing
{
    internal class AsynchronousDataProcessor<TInput,TOutput>
    {
        private readonly BlockingCollection<TInput> _input;
        private readonly BlockingCollection<TOutput> _output;
        private readonly Func<TInput, TOutput> _transform;
        private readonly int _maxConcurrentProcessingThreads;
        private Task _task;

        public AsynchronousDataProcessor(BlockingCollection<TInput> input, BlockingCollection<TOutput> output, Func<TInput,TOutput> transform, int maxConcurrentProcessingThreads)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if(output==null)
            {
                throw new ArgumentNullException("output");
            }
            if(transform==null)
            {
                throw new ArgumentNullException("transform");
            }
            _input = input;
            _output = output;
            _transform = transform;
            _maxConcurrentProcessingThreads = maxConcurrentProcessingThreads;
        }

        public Task BeginProcessing()
        {
            Task newTask = new Task(ProcessData,TaskCreationOptions.LongRunning);
            // The exchange lets only the first call start work; any later call finds a task
            // already stored and throws.
            if(Interlocked.Exchange(ref _task,newTask)!=null)
            {
                throw new InvalidOperationException("Operation cannot be performed after execution begins.");
            }
            _task.Start();
            return _task;
        }

        private void ProcessData()
        {
            // With zero threads the array is empty, so the loop is skipped and the output is
            // completed at once.
            var workers = Enumerable.Range(0, _maxConcurrentProcessingThreads).Select(i=>StartWorkerTask()).ToArray();
            var errors = new List<Exception>();
            while(workers.Length>0)
            {
                int index = Task.WaitAny(workers);
                Task task = workers[index];
                workers[index] = null;
                if (task.IsFaulted)
                {
                    errors.AddRange(task.Exception.InnerExceptions);
                    // The item whose transform threw has already been taken from the input, so the
                    // recorded exception is its only trace; a fresh worker keeps draining the
                    // rest.
                    workers[index] = StartWorkerTask();
                }
                // Drops finished slots, so the loop ends only after every worker has returned
                // normally.
                workers = workers.Where(x => x != null).ToArray();
            }
            // Completed before any rethrow, so consumers of the output stop waiting even when
            // errors occurred.
            _output.CompleteAdding();
            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }
        }

        private Task StartWorkerTask()
        {
            return Task.Factory.StartNew(WorkerLoop, TaskCreationOptions.LongRunning);
        }

        private void WorkerLoop()
        {
            foreach (TInput item in _input.GetConsumingEnumerable())
            {
                _output.Add(_transform(item));
            }
        }
    }
}
