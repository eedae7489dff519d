/*
 * Builds dataflow blocks from processors and bounds each one by the configured thread count. A
 * processor that returns one output per input becomes a transform block. A processor that yields
 * many outputs becomes an action block feeding a buffer, and the two are exposed as a single
 * propagator. The bounded capacity makes upstream senders wait instead of queuing without limit.
 */
using System;
using System.Threading;
using System.Threading.Tasks.Dataflow;

namespace VELMELIA.Communicator
{
    static class BlockUtils
    {
        public static IPropagatorBlock<TTransformInput, TProcessorOutput> CreateProcessorBlock<TTransformInput, TProcessorOutput>(
            this IDataProcessor<TTransformInput, TProcessorOutput> processor, WorkflowOptions options, CancellationToken cancellationToken)
        {
            // Parallelism and capacity both equal options.Threads: with Threads = 4, up to four
            // inputs run at once and the block holds at most four items, so further sends wait.
            return new TransformBlock<TTransformInput, TProcessorOutput>( processor.Process, new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = options.Threads,
                BoundedCapacity = options.Threads,
                CancellationToken = cancellationToken,
            } );
        }

        public static IPropagatorBlock<TTransformInput, TProcessorOutput> CreateProcessorBlock<TTransformInput, TProcessorOutput>(
            this IDataProcessorMany<TTransformInput, TProcessorOutput> processor, WorkflowOptions options, CancellationToken cancellationToken)
        {
           var outputBlock = new BufferBlock<TProcessorOutput>( new DataflowBlockOptions
           {
              BoundedCapacity = options.Threads,
              CancellationToken = cancellationToken,
           } );

            // The input block uses default options, so inputs run one at a time and their outputs
            // stay in order. Awaiting SendAsync into the bounded buffer pauses enumeration until
            // downstream takes items.
            var inputBlock = new ActionBlock<TTransformInput>( async input => {
                await foreach( var output in processor.Process(input) )
                {
                    await outputBlock.SendAsync(output);
                }
            } );

            // Without this continuation the buffer would never complete, and consumers waiting on
            // its completion would hang. A faulted input passes its exception on to the buffer.
            inputBlock.Completion.ContinueWith( t => {
                if( t.IsFaulted )
                {
                    ((IDataflowBlock)outputBlock).Fault(t.Exception);
                }
                outputBlock.Complete();
            } );

            // The action block is the target side and the buffer is the source side, so callers
            // see a single block.
            return DataflowBlock.Encapsulate(inputBlock, outputBlock);
        }
    }
}
