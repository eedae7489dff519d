/*
 * Runs indexing with an optional cancellation token and reports processing failures through the
 * IndexError event.
 */
using System;
using System.Threading;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public interface IIndexEngine
    {
        event EventHandler<ProcessingErrorEventArgs> IndexError;
        void Index(CancellationToken token = default(CancellationToken));
    }
}
