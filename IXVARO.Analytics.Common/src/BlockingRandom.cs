/*
 * Serializes every call on one Random instance through a private lock object, so several threads
 * can share one generator without interleaving updates to its internal state. Each override takes
 * the lock and forwards to the base method.
 */
using System;


namespace IXVARO.Analytics.Common
{
    /// <summary>
    /// Wrapper for the <see cref="Random"/> class to provide thread safety.
    /// </summary>
    internal class BlockingRandom
        : Random
    {
        public override Int32 Next()
        {
            lock (_lock)
            {
                return base.Next();
            }
        }

        public override Int32 Next(Int32 maxValue)
        {
            lock (_lock)
            {
                return base.Next(maxValue);
            }
        }

        public override Int32 Next(Int32 minValue, Int32 maxValue)
        {
            lock (_lock)
            {
                return base.Next(minValue, maxValue);
            }
        }

        public override void NextBytes(Byte[] buffer)
        {
            lock (_lock)
            {
                base.NextBytes(buffer);
            }
        }

        public override Double NextDouble()
        {
            lock (_lock)
            {
                return base.NextDouble();
            }
        }

        protected override Double Sample()
        {
            lock (_lock)
            {
                return base.Sample();
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so a base method that calls the overridden Sample on the
        /// same thread does not deadlock.
        /// </summary>
        private readonly Object _lock = new Object();
    }
}
