/*
 * Queues index compaction or rebuild for given index storage ids, or a rebuild with no ids.
 */
using System.Collections.Generic;

namespace IXVARO.Eda
{
    public interface IIndexManager
    {
        void QueueIndexCompact(IEnumerable<int> indexStorageIds);
        void QueueIndexRebuild();
        void QueueIndexRebuild(IEnumerable<int> indexStorageIds);
    }
}
