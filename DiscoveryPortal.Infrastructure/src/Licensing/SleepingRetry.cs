/*
 * Retry callback that logs the failed attempt, blocks the calling thread for waitSeconds, then
 * says whether another try is allowed.
 */
using System;
using System.Threading;
using VELMELIA.Logging;

#nullable enable

namespace DiscoveryPortal.Infrastructure.Licensing;

internal sealed class SleepingRetry
{
    private readonly int maxRetries;
    private readonly int waitSeconds;

    public SleepingRetry(int maxRetries,
                         int waitSeconds)
    {
        this.maxRetries  = maxRetries;
        this.waitSeconds = waitSeconds;
    }

    public bool Policy(int tryCount, Exception? ex)
    {
        Log.Info($"Attempt {tryCount} of {maxRetries} failed, trying again in {waitSeconds} seconds, error: {ex.ToLogMessage()}");
        Thread.Sleep(TimeSpan.FromSeconds(waitSeconds));

        // With maxRetries 3, try 3 returns false, but only after its sleep.
        return tryCount < maxRetries;
    }
}
