/*
 * Extends the pipeline runner with a typed last stage, so further processors, a writer or a
 * completion callback can be chained onto it. Each chaining call hands off to an ExecutorFactory
 * built over the same final block, reader, token and initializer list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace VELMELIA.Communicator
{
    internal sealed class Executor<TSource, TOutput> : Executor, IExecutor<TOutput>
    {
        private readonly ExecutorFactory<TSource, TOutput> executorFactory;

        public Executor( IDataReaderReader source, IPropagatorBlock<TSource, TOutput> final,
             IReadOnlyCollection<IRequireInitialization> initializers, CancellationToken cancellationToken )
            : base(source, final, initializers)
        {
            this.executorFactory = new( final, source, cancellationToken, initializers );
        }

        public IExecutor<TOutput> CompleteWith( ExecutionCompleteDelegate? executionComplete )
        {
            // The callback runs only if the final block finishes without fault or cancellation.
            // Its task is not kept, so Execute does not wait for it.
            this.final.Completion.ContinueWith( async ( _ ) =>
            {
                if ( executionComplete != null )
                {
                    await executionComplete();
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion );
            // Returns the same executor, so chaining continues from this stage.
            return this;
        }
         
        public IExecutor<TProcessOutput> ProcessWith<TProcessOutput>( IDataProcessor<TOutput, TProcessOutput> processor, WorkflowOptions options )
        {
            return this.executorFactory.ProcessWith<TProcessOutput>( processor, options );
        }

        public IExecutor<TProcessorOutput> ProcessWith<TProcessorOutput>( IDataProcessorMany<TOutput, TProcessorOutput> processor, WorkflowOptions options )
        {
            return this.executorFactory.ProcessWith<TProcessorOutput>( processor, options );
        }


        public IExecutor WriteTo( IDataWriter<TOutput> destination, WorkflowOptions options )
        {
            return this.executorFactory.WriteTo( destination, options );
        }
    }
}
