/*
 * Extension entry points that start a workflow from one or more readers and return the first
 * stage, to which processors or writers are attached.
 */
using System.Collections.Generic;
using System.Threading;

namespace VELMELIA.Communicator
{
    public static class Workflow
    {
        /// <summary>
        /// The stage's output type is T[], so the steps that follow receive arrays of items.
        /// </summary>
        public static IOutputTo<T[]> WithBatchDataSource<T>(this IDataReader<T> dataSource, int batchSize, CancellationToken cancellationToken)
        {
            return DataBlock.Create(dataSource, batchSize, cancellationToken);
        }

        public static IOutputTo<T> WithDataSource<T>(IDataReader<T> dataReader, CancellationToken cancellationToken)
        {
            // The single reader is wrapped in a one-element collection and goes through the same
            // creation call as the multiple-reader path.
            return DataBlock.Create<T>([dataReader], cancellationToken);
        }

        public static IOutputTo<T> WithMultipleDataSources<T>(this IEnumerable<IDataReader<T>> dataReaders, CancellationToken cancellationToken)
        {
            return DataBlock.Create(dataReaders, cancellationToken);
        }
    }
}
