/*
 * Starts a pipeline by feeding one or more data readers into a buffer block or a batching block.
 * The instance reads each reader to the end in list order, then completes the block. Readers that
 * need it are initialized before reading and completed afterward. Linking to processors or writers
 * is delegated to an ExecutorFactory, which receives this object as the reader to run and the list
 * of readers needing initialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace VELMELIA.Communicator
{
    internal class DataBlock
    {
        public static IOutputTo<TInput> Create<TInput>(IDataReader<TInput> dataSources, CancellationToken cancellationToken)
        {
            // A single reader is wrapped in a one-element array so both overloads share one path.
            return Create(new[] { dataSources }, cancellationToken);
        }

        public static IOutputTo<TInput> Create<TInput>(IEnumerable<IDataReader<TInput>> dataSources, CancellationToken cancellationToken)
        {
            // No BoundedCapacity is set, so the buffer is unbounded and reading can run ahead of
            // consumers.
            return new DataBlock<TInput, TInput>(new BufferBlock<TInput>( new DataflowBlockOptions {
                                                    CancellationToken = cancellationToken
                                                } ), dataSources, cancellationToken);
        }

        public static IOutputTo<TInput[]> Create<TInput>(IDataReader<TInput> dataReader, int batchSize, CancellationToken cancellationToken)
        {
            // Items are grouped into arrays of batchSize. With batchSize = 100, 250 items give
            // batches of 100 and 100, and the remaining 50 are released as a final batch when the
            // block completes. The capacity makes the reader wait once a full batch is pending.
            return new DataBlock<TInput, TInput[]>(new BatchBlock<TInput>( batchSize, new GroupingDataflowBlockOptions {
                                                    BoundedCapacity = batchSize,
                                                    CancellationToken = cancellationToken
                                                } ), dataReader, cancellationToken);
        }
    }

    internal class DataBlock<TInput, TOutput> : IOutputTo<TOutput>, IDataReaderReader
    {
        private readonly IPropagatorBlock<TInput, TOutput> block;

        internal DataBlock(IPropagatorBlock<TInput, TOutput> block, IDataReader<TInput> dataSource, CancellationToken cancellationToken) : 
            this(block, new[] { dataSource }, cancellationToken)
        {
        }

        internal DataBlock(IPropagatorBlock<TInput, TOutput> block, IEnumerable<IDataReader<TInput>> dataSources, CancellationToken cancellationToken)
        {
            // This list of initializable readers goes to the executor factory. Read also
            // initializes each such reader itself just before reading it.
            List<IRequireInitialization> initializables = dataSources.Where(f => f is IRequireInitialization).Cast<IRequireInitialization>().ToList();

            this.block = block;
            this.dataSources = dataSources.ToImmutableList();
            executorFactory = new ExecutorFactory<TInput, TOutput>( block, this, cancellationToken, initializables );
        }

        /// <summary>
        /// Faulting the block ends it with the given exception instead of normal completion.
        /// </summary>
        public void Fault(Exception ex)
        {
            block.Fault(ex);
        }

        private readonly ImmutableList<IDataReader<TInput>> dataSources;
        private readonly ExecutorFactory<TInput, TOutput> executorFactory;

        public IExecutor<TNextOutput> ProcessWith<TNextOutput>(IDataProcessor<TOutput, TNextOutput> processor, WorkflowOptions options)
        {
            return executorFactory.ProcessWith<TNextOutput>( processor, options );
        }

        public IExecutor<TNextOutput> ProcessWith<TNextOutput>(IDataProcessorMany<TOutput, TNextOutput> processor, WorkflowOptions options)
        {
            return executorFactory.ProcessWith<TNextOutput>(processor, options);
        }

        public IExecutor WriteTo(IDataWriter<TOutput> destination, WorkflowOptions options)
        {
            return executorFactory.WriteTo( destination, options );
        }

        /// <summary>
        /// Readers are drained one after another, not concurrently. The block is completed only
        /// after all of them finish, and it is not completed if any reader throws.
        /// </summary>
        async ValueTask IDataReaderReader.Read()
        {
            foreach( var dataSource in dataSources )
                await Read(dataSource);
            block.Complete();
        }

        /// <summary>
        /// Each reader goes through three steps in order: initialize, read every item, complete.
        /// Awaiting SendAsync lets a bounded batch block hold the reader back.
        /// </summary>
        private async ValueTask Read(IDataReader<TInput> dataSource)
        {
            if( dataSource is IRequireInitialization initializable )
                await initializable.Initialize();

            await foreach( var item in dataSource.ReadAll() )
                await block.SendAsync( item );

            if(dataSource is IRequireCompletion completable)
                await completable.Complete();
        }
    }
}
