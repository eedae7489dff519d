/*
 * Exposes a current PoolingInterval that callers can widen with ExpandInterval or return to its
 * default value.
 */
using System;

namespace CallaRo.Azure.Interfaces
{
    internal interface ILinearPoolingIntervalProvider
    {
        TimeSpan PoolingInterval { get; }

        void ExpandInterval();

        void ResetIntervalToDefault();
    }
}
