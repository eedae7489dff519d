/*
 * Throttles an action so that a burst of dispatched values leads to one call, with only the most
 * recently pushed value, after the interval. The first Dispatch starts a timer, and later calls
 * while it is pending only push. Tick disposes the timer, so the next Dispatch starts a new one.
 * With a 500 ms interval, dispatching a, b and c within 100 ms gives one call with c about 500 ms
 * after a.
 */
using System.Collections.Concurrent;

namespace DiscoveryPortal.Api.Infrastructure;

internal class ThrottledAction<TParam> : IDisposable
{
    private readonly Action<TParam> action;
    private readonly int intervalMs;
    private bool disposedValue;
    private ConcurrentStack<TParam> stack = new();
    private Timer? timer;
    private readonly object timerLock = new();

    public ThrottledAction(
        int intervalMs,
        Action<TParam> action
    )
    {
        this.intervalMs = intervalMs;
        this.action = action;
    }

    public void Dispatch(TParam param)
    {
        stack.Push(param);
        lock (timerLock)
        {
            if (timer != null)
            {
                return;
            }
            StopTimer();

            // The period equals the due time, but Tick disposes the timer on its first run, so
            // each timer fires once.
            timer = new Timer(Tick, null, intervalMs, intervalMs);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                StopTimer();
            }

            disposedValue = true;
        }
    }

    private void StopTimer()
    {
        timer?.Dispose();
        timer = null;
    }

    private void Tick(object? sender)
    {
        StopTimer();
        if (stack.TryPop(out TParam? param))
        {
            // Older values pushed during the interval are dropped, not replayed.
            stack.Clear();
            action?.Invoke(param);
        }
    }
}
