/*
 * Groups the given document ids under a named result set, taking an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Processing
{
    public interface IMinHashGroupEngine
    {
        void GroupDocuments(string resultSetName, IEnumerable<string> docIdsToProcess,
            CancellationToken token = default(CancellationToken));
    }
}
