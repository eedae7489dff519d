/*
 * Keeps an interval that starts at 10 seconds and grows by 2 seconds per expansion up to 30
 * seconds, and can be reset to 10 seconds.
 */
using System;
using CallaRo.Azure.Interfaces;

namespace CallaRo.Azure.Utility
{
    internal sealed class LinearPoolingIntervalProvider : ILinearPoolingIntervalProvider
    {
        private const int _INTERVAL_STEP = 2;

        private readonly TimeSpan _maximalPoolingInterval = TimeSpan.FromSeconds(30d);
        private TimeSpan MinimalPoolingInterval { get; } = TimeSpan.FromSeconds(10d);
        public TimeSpan PoolingInterval { get; private set; } = TimeSpan.FromSeconds(10);

        public void ExpandInterval()
        {
            // The stop test is equality, so the steps 10, 12, ..., 28, 30 land exactly on the cap
            // and expansion halts there.
            if (PoolingInterval == _maximalPoolingInterval)
            {
                return;
            }

            PoolingInterval = PoolingInterval.Add(TimeSpan.FromSeconds(_INTERVAL_STEP));
        }

        public void ResetIntervalToDefault()
        {
            PoolingInterval = MinimalPoolingInterval;
        }
    }
}
