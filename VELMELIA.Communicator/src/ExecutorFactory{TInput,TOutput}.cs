/*
 * Builds the next stage of a dataflow pipeline from the current block. Each call links the current
 * block to a new processor or writer block with completion propagation, so the reader's completion
 * or fault flows down the chain. Initializers are collected in pipeline order, and Execute runs
 * them before reading. Completion hooks attach as continuations on the new block.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace VELMELIA.Communicator
{
    internal sealed class ExecutorFactory<TInput, TOutput>
    {
        private readonly CancellationToken cancellationToken;
        private readonly IPropagatorBlock<TInput, TOutput> currentBlock;
        /// <summary>
        /// Immutable, so Add returns a new list and leaves the lists of earlier executors
        /// unchanged.
        /// </summary>
        private readonly ImmutableList<IRequireInitialization> initializers;
        private readonly IDataReaderReader source;

        public ExecutorFactory( IPropagatorBlock<TInput, TOutput> currentBlock, IDataReaderReader source,
             CancellationToken cancellationToken, IReadOnlyCollection<IRequireInitialization> initializers )
        {
            this.currentBlock = currentBlock;
            this.source = source;
            this.cancellationToken = cancellationToken;
            this.initializers = initializers.ToImmutableList();
        }

        public IExecutor<TNextOutput> ProcessWith<TNextOutput>( IDataProcessor<TOutput, TNextOutput> processor, WorkflowOptions options )
        {
            IPropagatorBlock<TOutput, TNextOutput> nextBlock =
                BlockUtils.CreateProcessorBlock<TOutput, TNextOutput>( processor, options, this.cancellationToken );
            return this.CreateExecutor( nextBlock, processor as IRequireInitialization, processor as IRequireCompletion );
        }
        public IExecutor<TNextOutput> ProcessWith<TNextOutput>( IDataProcessorMany<TOutput, TNextOutput> processor, WorkflowOptions options )
        {
            IPropagatorBlock<TOutput, TNextOutput> nextBlock =
                BlockUtils.CreateProcessorBlock<TOutput, TNextOutput>( processor, options, this.cancellationToken );
            return this.CreateExecutor( nextBlock, processor as IRequireInitialization, processor as IRequireCompletion );
        }
        public IExecutor WriteTo( IDataWriter<TOutput> writer, WorkflowOptions options )
        {
            // BoundedCapacity equals the thread count, so at most that many items wait or run in
            // the writer and upstream blocks pause when it is full. Both values must be positive
            // or DataflowBlockOptions.Unbounded.
            var nextBlock = new ActionBlock<TOutput>( writer.Write, new()
            {
                BoundedCapacity = options.Threads,
                CancellationToken = this.cancellationToken,
                MaxDegreeOfParallelism = options.Threads
            } );
            this.currentBlock.LinkTo( nextBlock, new()
            {
                PropagateCompletion = true
            } );
            Task? completed = null;
            if ( writer is IRequireCompletion completion )
            {
                // The writer's Complete hook runs only after every item was written successfully,
                // and Execute awaits it.
                completed = nextBlock.Completion.ContinueWith( async ( _ ) =>
                {
                    // Unwrap, applied to this continuation, makes completed finish only when
                    // Complete itself does.
                    await completion.Complete();
                }, TaskContinuationOptions.OnlyOnRanToCompletion ).Unwrap();
            }
            if ( writer is IRequireInitialization initializerWork )
            {
                // A writer's initializer goes last, after those of all processors.
                return new Executor( this.source, nextBlock, this.initializers.Add( initializerWork ), completed );
            }

            return new Executor( this.source, nextBlock, this.initializers, completed );
        }

        #region Private
        private IExecutor<TNextOutput> CreateExecutor<TNextOutput>( IPropagatorBlock<TOutput, TNextOutput> processorBlock,
            IRequireInitialization? initializer, IRequireCompletion? completion )
        {
            this.currentBlock.LinkTo( processorBlock, new() { PropagateCompletion = true } );
            // Handle the completion of the processorblock.
            processorBlock.Completion.ContinueWith( ( t ) =>
            {
                // A fault in this stage is passed to the reader through Fault as the aggregate
                // exception. The continuation does not run if the token is canceled first.
                if ( t.IsFaulted )
                {
                    this.source.Fault( t.Exception );
                    return;
                }
            }, this.cancellationToken );
            //Handle the completion of the completed object from the result.
            if ( completion != null )
            {
                // Unlike the writer's hook, this runs whether the stage succeeded, faulted or was
                // canceled, and Execute does not await it.
                processorBlock.Completion.ContinueWith( async ( t ) =>
                {
                    await completion.Complete();
                }, this.cancellationToken );
            }
            if ( initializer != null )
            {
                return new Executor<TOutput, TNextOutput>( this.source, processorBlock, initializers.Add( initializer ), this.cancellationToken );
            }
            return new Executor<TOutput, TNextOutput>( this.source, processorBlock, initializers, this.cancellationToken );
        }
        #endregion
    }
}
