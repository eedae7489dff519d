/*
 * Stores ParquetConverters in a dictionary keyed by their source and Parquet type pair, taken from
 * the generic arguments through ParquetUtils. It exposes them as an ICollection. Adding a
 * converter whose pair already exists replaces the old entry. The writer resolves converters by
 * source type. The reader resolves them by source type and Parquet type. Both try an exact match
 * first and then any assignable type in dictionary enumeration order, where the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.Communicator.Parquet
{
    /// <summary>
    /// As a record, two maps with the same two types compare equal, which makes them usable as
    /// dictionary keys.
    /// </summary>
    internal sealed record class ParquetConverterTypeMap(
        Type SourceType,
        Type ParquetType);

    internal sealed class ParquetConverterList : ICollection<ParquetConverter>
    {
        private readonly IDictionary<ParquetConverterTypeMap, ParquetConverter> sourceConverters =
            new Dictionary<ParquetConverterTypeMap, ParquetConverter>();

        public int Count => sourceConverters.Count;

        public bool IsReadOnly => false;

        public void Add(ParquetConverter item)
        {
            ParquetConverterTypeMap converterType = ParquetUtils.GetConverterTypeMap(item);

            // The indexer overwrites, so a later converter with the same type pair replaces the
            // earlier one instead of throwing.
            this.sourceConverters[converterType] = item;
        }

        public void Clear() => sourceConverters.Clear();

        public bool Contains(ParquetConverter item) => sourceConverters.Values.Contains(item);

        public void CopyTo(ParquetConverter[] array, int arrayIndex) => sourceConverters.Values.CopyTo(array, arrayIndex);

        public IEnumerator<ParquetConverter> GetEnumerator() => sourceConverters.Values.GetEnumerator();

        public bool Remove(ParquetConverter item)
        {
            ParquetConverterTypeMap converterType = ParquetUtils.GetConverterTypeMap(item);

            if (!sourceConverters.TryGetValue(converterType, out ParquetConverter? converter))
            {
                return false;
            }

            // Removal only succeeds when the stored entry for the pair is the very same instance
            // that was passed in.
            if (converter.GetType() != item.GetType())
            {
                return false;
            }
            if (converter != item)
            {
                return false;
            }

            return sourceConverters.Remove(converterType);
        }

        internal ParquetConverter? GetConvertBackConverter(Type sourceType, Type parquetType, bool isArrayField = false)
        {
            // Example: a list column of int looks up IEnumerable<int>, which matches
            // EnumerableConverter<int>.
            Type fieldType = isArrayField ? typeof(IEnumerable<>).MakeGenericType(parquetType) : parquetType;
            ParquetConverterTypeMap key = new ParquetConverterTypeMap(
                sourceType,
                fieldType
            );
            if(sourceConverters.TryGetValue(key, out var value))
            {
                return value;
            }

            // Fallback: the stored source type must be the requested type or a base of it, and the
            // requested field type must accept the stored Parquet type.
            foreach(ParquetConverterTypeMap map in this.sourceConverters.Keys)
            {
                if (CanInherit(map.SourceType, sourceType) && ParquetTypeMatch(map.ParquetType, fieldType, false))
                {
                    return sourceConverters[map];
                }
            }
            return null;
        }

        internal ParquetConverter? GetSourceConverter(Type type)
        {
            // An exact source-type match is preferred over the assignable scan below.
            ParquetConverterTypeMap? result = sourceConverters.Keys.FirstOrDefault(f => f.SourceType == type);
            if (result != null)
            {
                return sourceConverters[result];
            }

            // Example: an int[] field has no exact entry, but IEnumerable<int> is assignable from
            // int[], so among the built-in converters it resolves to EnumerableConverter<int>.
            result = sourceConverters.Keys.FirstOrDefault(f => CanInherit(f.SourceType, type));

            if (result != null)
            {
                return sourceConverters[result];
            }

            return null;
        }

        private bool CanInherit(Type baseType, Type typeToTest)
        {
            if (baseType == typeToTest)
            {
                return true;
            }
            if (baseType.IsAssignableFrom(typeToTest))
            {
                return true;
            }

            return false;
        }


        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();


        /// <summary>
        /// Matches when the types are equal or when typeToTest is assignable from knownType.
        /// </summary>
        private bool ParquetTypeMatch(Type knownType, Type typeToTest, bool isArrayField)
        {
            Type actualType = isArrayField ? typeToTest : typeToTest;
            if (knownType == actualType)
            {
                return true;
            }

            if (actualType.IsAssignableFrom(knownType))
            {
                return true;
            }
            return false;
        }
    }
}
