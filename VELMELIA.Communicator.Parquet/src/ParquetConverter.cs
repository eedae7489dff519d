/*
 * Defines converters between a field's source type and the type stored in Parquet. The non-generic
 * base lets converters of any type pair sit in one collection. The generic subclass carries both
 * types in its type arguments, and ParquetUtils reads them by reflection. Its ConvertTo and
 * ConvertBack are also invoked by reflection. Each instance checks, when constructed, that its
 * Parquet type is a supported primitive, a nullable form of one, or an enumerable of these. So an
 * unsupported converter fails at creation rather than at write time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.Communicator.Parquet
{
    public abstract class ParquetConverter
    {
        /// <summary>
        /// True when the given type is assignable to the converter's source type.
        /// </summary>
        public abstract bool CanConvertFrom(Type typeToConvert);

        /// <summary>
        /// True when the given type is assignable to the converter's Parquet type.
        /// </summary>
        public abstract bool CanConvertTo(Type typeToConvert);
    }

    public abstract class ParquetConverter<TSource, TParquetType> : ParquetConverter
    {
        internal Type ParquetType => outputType;
        internal Type SourceType => sourceType;
        /// <summary>
        /// These statics are per closed generic type, so each source and Parquet type pair has its
        /// own values.
        /// </summary>
        private static readonly Type outputType = typeof(TParquetType);

        private static readonly Type sourceType = typeof(TSource);

        private static readonly HashSet<Type> SupportedPrimitives = new HashSet<Type>
        {
                    typeof(byte[]),
                    typeof(byte),
                    typeof(sbyte),
                    typeof(short),
                    typeof(ushort),
                    typeof(int),
                    typeof(bool),
                    typeof(string),
                    typeof(float),
                    typeof(long),
                    typeof(double),
                    typeof(decimal),
                    typeof(DateTimeOffset),
                    typeof(DateTime),

                    // Nullable types
                    typeof(byte?[]),
                    typeof(byte?),
                    typeof(sbyte?),
                    typeof(short?),
                    typeof(ushort?),
                    typeof(int?),
                    typeof(bool?),
                    typeof(float?),
                    typeof(long?),
                    typeof(double?),
                    typeof(decimal?),
                    typeof(DateTimeOffset?),
                    typeof(DateTime?)
        };

        public abstract TSource ConvertBack(TParquetType output);
        public abstract TParquetType ConvertTo(TSource source);

        protected ParquetConverter()
        {
            // Throws ArgumentException for an unsupported TParquetType. For example, a converter
            // with Guid as its Parquet type fails here, because Guid is not in the set.
            ValidateOutputType(outputType);
        }

        public override bool CanConvertFrom(Type typeToConvert) =>
            sourceType.IsAssignableFrom(typeToConvert);

        public override bool CanConvertTo(Type typeToConvertTo) =>
            outputType.IsAssignableFrom(typeToConvertTo);
        private static bool IsValidPrimitive(Type type)
        {
            if (SupportedPrimitives.Contains(type))
            {
                return true;
            }
            // Strips one Nullable layer, so a nullable form of any listed value type also passes.
            Type? underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null && SupportedPrimitives.Contains(underlyingType))
            {
                return true;
            }
            return false;
        }
        private static void ValidateOutputType(Type type)
        {
            if(IsValidPrimitive(type))
            {
                return;
            }
            // Check if IEnumerable type or byte[] type
            Type? underlyingType = type.GetEnumerableType();
            if (underlyingType != null && IsValidPrimitive(underlyingType))
            {
                return;
            }

            throw new ArgumentException(
                $"Type {type.FullName} is not a type that is " +
                $"supported by parquet files. Type must be " +
                $"{String.Join(", ", SupportedPrimitives.Select(t => t.Name).ToArray())} " +
                $"or an IEnumerable<T> of {String.Join(", ", SupportedPrimitives.Select(t => t.Name).ToArray())}");
        }

    }
}
