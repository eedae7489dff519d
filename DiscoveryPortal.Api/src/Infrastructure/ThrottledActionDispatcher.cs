/*
 * Keeps one ThrottledAction per partition key, so each key is throttled on its own while all keys
 * share the same interval and action.
 */
using System.Collections.Concurrent;

namespace DiscoveryPortal.Api.Infrastructure;

public class ThrottledActionDispatcher<TPartitionKey, TParam>
{
    private readonly ConcurrentDictionary<TPartitionKey, ThrottledAction<TParam>> actions = new();
    private readonly Action<TParam> action;
    private readonly int intervalMs;

    public ThrottledActionDispatcher(
        int intervalMs,
        Action<TParam> action
    )
    {
        this.intervalMs = intervalMs;
        this.action = action;
    }


    public void Invoke(TPartitionKey partitionKey, TParam param)
    {
        // The throttler for a key is created on its first use and kept for the dispatcher's
        // lifetime.
        if (!actions.TryGetValue(partitionKey, out ThrottledAction<TParam>? action))
        {
            action = new ThrottledAction<TParam>(intervalMs, this.action);
            actions.TryAdd(partitionKey, action);
        }

        action.Dispatch(param);
    }
}
