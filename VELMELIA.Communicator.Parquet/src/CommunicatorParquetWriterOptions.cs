/*
 * Holds the converter set shared by CommunicatorParquetWriter and CommunicatorParquetReader, and
 * sends their lookups to a ParquetConverterList. The built-in set has four groups. The first two
 * map scalar and nullable scalar types to themselves, except that DateTime goes through
 * DateTimeConverter or NullableDateTimeConverter and Guid goes through GuidConverter or
 * NullableGuidConverter. The last two groups pass the same types through as IEnumerable<T> for
 * list fields. Converters can be added or removed through Converters. An entry with the same
 * source and Parquet type pair replaces the built-in one.
 */
using System;
using System.Collections.Generic;

namespace VELMELIA.Communicator.Parquet
{
    public class CommunicatorParquetWriterOptions
    {
        /// <summary>
        /// This single static instance is used by every reader and writer created without options,
        /// so changes to its Converters affect all of them.
        /// </summary>
        public static readonly CommunicatorParquetWriterOptions Default = new CommunicatorParquetWriterOptions();

        /// <summary>
        /// The list is keyed by each converter's (source type, Parquet type) pair, so no two
        /// entries here share a pair. DateTime maps to DateTimeOffset, and its list form stays
        /// DateTime.
        /// </summary>
        private readonly ParquetConverterList parquetConverters = new ParquetConverterList
        {
            new SameTypeConverter<byte[]>(),
            new SameTypeConverter<byte>(),
            new SameTypeConverter<sbyte>(),
            new SameTypeConverter<short>(),
            new SameTypeConverter<ushort>(),
            new SameTypeConverter<int>(),
            new SameTypeConverter<bool>(),
            new SameTypeConverter<string>(),
            new SameTypeConverter<float>(),
            new SameTypeConverter<long>(),
            new SameTypeConverter<double>(),
            new SameTypeConverter<decimal>(),
            new SameTypeConverter<DateTimeOffset>(),
            new DateTimeConverter(),
            new GuidConverter(),

            new SameTypeConverter<byte?[]>(),
            new SameTypeConverter<byte?>(),
            new SameTypeConverter<sbyte?>(),
            new SameTypeConverter<short?>(),
            new SameTypeConverter<ushort?>(),
            new SameTypeConverter<int?>(),
            new SameTypeConverter<bool?>(),
            new SameTypeConverter<float?>(),
            new SameTypeConverter<long?>(),
            new SameTypeConverter<double?>(),
            new SameTypeConverter<decimal?>(),
            new SameTypeConverter<DateTimeOffset?>(),
            new NullableDateTimeConverter(),
            new NullableGuidConverter(),

            new EnumerableConverter<byte[]>(),
            new EnumerableConverter<byte>(),
            new EnumerableConverter<sbyte>(),
            new EnumerableConverter<short>(),
            new EnumerableConverter<ushort>(),
            new EnumerableConverter<int>(),
            new EnumerableConverter<bool>(),
            new EnumerableConverter<string>(),
            new EnumerableConverter<float>(),
            new EnumerableConverter<long>(),
            new EnumerableConverter<double>(),
            new EnumerableConverter<decimal>(),
            new EnumerableConverter<DateTimeOffset>(),
            new EnumerableConverter<DateTime>(),

            new EnumerableConverter<byte?[]>(),
            new EnumerableConverter<byte?>(),
            new EnumerableConverter<sbyte?>(),
            new EnumerableConverter<short?>(),
            new EnumerableConverter<ushort?>(),
            new EnumerableConverter<int?>(),
            new EnumerableConverter<bool?>(),
            new EnumerableConverter<float?>(),
            new EnumerableConverter<long?>(),
            new EnumerableConverter<double?>(),
            new EnumerableConverter<decimal?>(),
            new EnumerableConverter<DateTimeOffset?>(),
            new EnumerableConverter<DateTime?>(),
        };

        /// <summary>
        /// Returns the live internal list rather than a copy, so Add and Remove here change the
        /// lookups below.
        /// </summary>
        public ICollection<ParquetConverter> Converters { get => parquetConverters; }

        /// <summary>
        /// Used by the reader. For list fields the Parquet type is wrapped as IEnumerable&lt;&gt;
        /// before matching.
        /// </summary>
        internal ParquetConverter? GetConvertBackConverter(Type sourceType, Type parquetType, bool isArray)
            => parquetConverters.GetConvertBackConverter(sourceType, parquetType, isArray);

        /// <summary>
        /// Used by the writer, and it matches on the source type only.
        /// </summary>
        internal ParquetConverter? GetSourceConverter(Type type) => parquetConverters.GetSourceConverter(type);

    }
}
