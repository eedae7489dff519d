/*
 * Declares an optional value with IsSome, Value and ValueOrDefault that can also be enumerated.
 */
using System.Collections.Generic;

namespace IXVARO.Analytics.Common.Monads
{
    public interface Maybe<out T> : IEnumerable<T>
    {
        bool IsSome { get; }
        T Value { get; }
        T ValueOrDefault { get; }
    }
}
