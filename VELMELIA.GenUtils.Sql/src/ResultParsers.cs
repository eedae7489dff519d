/*
 * Maps a requested result type to a parser that reads column 0 of the current data row, so
 * single-value results need no custom parser. Callers ask TryGetSimpleParser for type T and get
 * either a ready parser or false with null. Nullable value types have their own entries that call
 * the nullable getters, while plain value types call the direct getters.
 */
namespace VELMELIA.GenUtils.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    internal static class ResultParsers
    {
        /// <summary>
        /// Values are stored as object because each parser has a different generic type; every
        /// entry is keyed by the exact type its parser produces, so int and int? are separate keys.
        /// </summary>
        internal static readonly IReadOnlyDictionary<Type, object>
            SimpleParsers = new Dictionary<Type, object>
                                {
                                    { typeof(int), new ResultParser<int>(dr => dr.GetInt32(0)) },
                                    { typeof(long), new ResultParser<long>(dr => dr.GetInt64(0)) },
                                    { typeof(bool), new ResultParser<bool>(dr => dr.GetBoolean(0)) },
                                    { typeof(DateTime), new ResultParser<DateTime>(dr => dr.GetDateTime(0)) },
                                    { typeof(decimal), new ResultParser<decimal>(dr => dr.GetDecimal(0)) },
                                    { typeof(float), new ResultParser<float>(dr => dr.GetFloat(0)) },
                                    { typeof(double), new ResultParser<double>(dr => dr.GetDouble(0)) },
                                    { typeof(byte), new ResultParser<byte>(dr => dr.GetByte(0)) },
                                    { typeof(Guid), new ResultParser<Guid>(dr => dr.GetGuid(0)) },
                                    { typeof(string), new ResultParser<string>(dr => dr.GetStringNullable(0)) },
                                    { typeof(byte[]), new ResultParser<byte[]>(dr => dr.GetBytes(0)) },
                                    { typeof(int?), new ResultParser<int?>(dr => dr.GetInt32Nullable(0)) },
                                    { typeof(long?), new ResultParser<long?>(dr => dr.GetInt64Nullable(0)) },
                                    { typeof(bool?), new ResultParser<bool?>(dr => dr.GetBooleanNullable(0)) },
                                    { typeof(DateTime?), new ResultParser<DateTime?>(dr => dr.GetDateTimeNullable(0)) },
                                    { typeof(decimal?), new ResultParser<decimal?>(dr => dr.GetDecimalNullable(0)) },
                                    { typeof(float?), new ResultParser<float?>(dr => dr.GetFloatNullable(0)) },
                                    { typeof(double?), new ResultParser<double?>(dr => dr.GetDoubleNullable(0)) },
                                    { typeof(byte?), new ResultParser<byte?>(dr => dr.GetByteNullable(0)) },
                                    { typeof(Guid?), new ResultParser<Guid?>(dr => dr.GetGuidNullable(0)) }
                                };

        internal static bool TryGetSimpleParser<T>(out ResultParser<T> parser)
        {
            var key = typeof(T);
            // Lookup matches the exact type only, so an enum type or any class other than string
            // and byte[] finds no entry.
            if (ResultParsers.SimpleParsers.TryGetValue(key, out var value))
            {
                // This cast holds because every value was stored under the key of its own result
                // type.
                parser = (ResultParser<T>)value;
                return true;
            }

            // On a miss the out value is null, so callers must check the return value before using
            // the parser.
            parser = null;
            return false;
        }
    }
}
