/*
 * Wraps a single value in a record so that plain strings, booleans or other values can be stored
 * as objects; New infers the type.
 */
namespace DiscoveryPortal.Infrastructure.Store
{
    internal sealed record ValueRecord<T>
    {
        public T Value { get; init; }
    }

    internal static class ValueRecord
    {
        public static ValueRecord<T> New<T>(T s) => new() { Value = s };
        public static ValueRecord<string> String(string s) => new() { Value = s };
        public static ValueRecord<bool> Bool(bool b) => new() { Value = b };
    }
}
