/*
 * Reflection helpers that find the element type of a generic sequence type and test whether a type
 * is a byte sequence, with the byte test falling back on an assignability check against
 * IEnumerable of the element type.
 */
using System;
using System.Collections.Generic;

namespace VELMELIA.Communicator.Parquet
{
    static class TypeExtensions
    {
        public static Type? GetEnumerableType(this Type type)
        {
            // String implements IEnumerable<char> but is excluded so it counts as a scalar.
            if (type == typeof(string))
                return null;

            //type is IEnumerable<T>
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return type.GetGenericArguments()[0];

            //type implements/extends IEnumerable<T>
            foreach (Type intType in type.GetInterfaces())
            {
                // The first generic IEnumerable interface found wins, so a type with several
                // element types yields whichever one GetInterfaces lists first.
                if (intType.IsGenericType
                    && intType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return intType.GetGenericArguments()[0];
                }
            }

            return null;
        }

        public static bool IsByteArray(this Type type)
        {
            if (type == typeof(byte[]))
                return true;

            if (Nullable.GetUnderlyingType(type) == typeof(byte[]))
                return true;

            if (type.IsEnumerableOfType<byte>())
                return true;

            return false;
        }

        public static bool IsEnumerableOfType<T>(this Type type)
        {
            return IsEnumerableOfType(type, typeof(T));
        }

        public static bool IsEnumerableOfType(this Type type, Type enumerableType)
        {
            // For example, List<byte> passes for byte because it implements IEnumerable<byte>.
            return typeof(IEnumerable<>).MakeGenericType(enumerableType).IsAssignableFrom(type);
        }
    }
}
