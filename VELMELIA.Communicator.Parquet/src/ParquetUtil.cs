/*
 * Reads converters through reflection. GetConverterTypeMap finds the ParquetConverter<,> base of a
 * converter's class and records its two type arguments as a ParquetConverterTypeMap, cached per
 * class. GetConvertTo and GetConvertBack wrap the matching public method of that base in an
 * untyped delegate. This lets the reader and writer call any converter with object values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace VELMELIA.Communicator.Parquet
{
    internal delegate object?  ParquetConverterDelegate(object? input);

    internal static class ParquetUtils
    {
        /// <summary>
        /// Keyed by the converter's runtime class, so every instance of one class shares a single
        /// map.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ParquetConverterTypeMap> converterTypeCache = new();
        private const BindingFlags methodFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod;

        public static ParquetConverterDelegate GetConvertBack(ParquetConverter converter)
        {
            Type genericConverter = GetGenericParquetConverterType(converter);
            MethodInfo convertBackMethod = genericConverter.GetMethod("ConvertBack")!;

            // Each call goes through MethodInfo.Invoke, so an exception thrown by the converter
            // surfaces wrapped in a TargetInvocationException.
            return delegate (object? input)
            {
                return convertBackMethod.Invoke(converter, new object?[] { input });
            };
        }
        public static ParquetConverterTypeMap GetConverterTypeMap(
            ParquetConverter converter)
        {
            Type converterType = converter.GetType();

            if (converterTypeCache.TryGetValue(converterType, out ParquetConverterTypeMap? typeMapFound))
            {
                return typeMapFound;
            }

            Type genericConverter = GetGenericParquetConverterType(converter);
            Type[] genericArgs = genericConverter.GetGenericArguments();

            // TryAdd followed by the indexer read means that concurrent first calls all get back
            // the one map that was stored.
            converterTypeCache.TryAdd(converterType, new ParquetConverterTypeMap(
                genericArgs[0],
                genericArgs[1]));

            return converterTypeCache[converterType];
        }

        public static ParquetConverterDelegate GetConvertTo(ParquetConverter converter)
        {
            Type genericConverter = GetGenericParquetConverterType(converter);
            MethodInfo convertBackMethod = genericConverter.GetMethod("ConvertTo")!;

            return delegate (object? input)
            {
                return convertBackMethod.Invoke(converter, new object?[] { input });
            };
        }



        /// <summary>
        /// Returns T for IEnumerable&lt;T&gt; itself or for the first IEnumerable&lt;&gt; interface
        /// the type implements. For string this gives char.
        /// </summary>
        public static Type? GetGenericIEnumerableType(Type type)
        {
            if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return type.GetGenericArguments()[0];
            }

            foreach(Type iface in type.GetInterfaces())
            {
                if(iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return iface.GetGenericArguments()[0];
                }
            }

            return null;
        }

        public static Type GetGenericParquetConverterType(ParquetConverter converter)
        {
            Type? baseType = converter.GetType();
            // Walks the base-class chain, so converters deriving from an intermediate subclass are
            // still found.
            while (baseType != null)
            {
                if (baseType.IsGenericType &&
                    baseType.GetGenericTypeDefinition() == typeof(ParquetConverter<,>))
                {
                    return baseType;
                }

                baseType = baseType.BaseType;
            }

            throw new InvalidOperationException(
                $"The type {converter.GetType().FullName} does not implement abstract " +
                $"class {typeof(ParquetConverter<,>).FullName}");
        }
    }
}
