/*
 * Reflection helpers for plugin discovery: reading a type's description and Guid attributes,
 * telling native files from managed ones, and deciding whether a type qualifies as a plugin of T.
 * Type checks compare full names rather than Type identity, so a base type or interface from
 * another load of the same assembly still matches.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VELMELIA.Solder
{
    internal static class ReflectionUtils
    {
        public static string GetDescription(Type type)
        {
            var descriptionAttribute = typeof(System.ComponentModel.DescriptionAttribute);
            var attribute = type.GetCustomAttribute(descriptionAttribute);
            if (attribute == null)
            {
                return null;
            }

            // Reads the Description property by name through reflection and returns null when the
            // attribute is absent.
            return (string)descriptionAttribute.GetProperty("Description").GetValue(attribute);
        }

        public static Guid GetGuid(Type type)
        {
            var guidAttribute = typeof(GuidAttribute);
            var attribute = type.GetCustomAttribute(guidAttribute);
            if (attribute == null)
            {
                // Without a usable GuidAttribute, a new random Guid is returned, so the same type
                // gets a different Guid on every scan. A malformed attribute value makes
                // Guid.Parse throw.
                return Guid.NewGuid();
            }

            var guidString = (string)guidAttribute.GetProperty("Value").GetValue(attribute);
            if (!string.IsNullOrWhiteSpace(guidString))
            {
                return Guid.Parse(guidString);
            }

            return Guid.NewGuid();
        }

        public static bool IsNativeDll(string path)
        {
            try
            {
                // Only reads the file's metadata. A non-managed image throws
                // BadImageFormatException and counts as native (true), a FileLoadException counts
                // as managed (false), and other exceptions propagate.
                AssemblyName.GetAssemblyName(path);
                return false;
            }
            catch (BadImageFormatException)
            {
                return true;
            }
            catch (FileLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// For an interface T, class Foo : MarshalByRefObject, T passes, but Foo : T alone fails.
        /// For an abstract class T, Foo must derive from both T and MarshalByRefObject. For a
        /// concrete T, T itself or any subclass passes, with no MarshalByRefObject requirement.
        /// </summary>
        public static bool IsValidPluginType<T>(Type type)
        {
            var targetType = typeof(T);
            var marshalByRef = typeof(MarshalByRefObject);

            if (!IsConcrete(type))
            {
                return false;
            }

            if (targetType.IsClass && targetType.IsAbstract)
            {
                return InheritsBaseType(type, targetType)
                    && InheritsBaseType(type, marshalByRef);
            }

            // Reached for interfaces, which report IsAbstract but not IsClass.
            if (targetType.IsAbstract)
            {
                return type.GetInterface(targetType.FullName) != null && InheritsBaseType(type, marshalByRef);
            }

            // Needed because InheritsBaseType compares base types only and never matches the type
            // itself.
            if (targetType.FullName.Equals(type.FullName))
            {
                return true;
            }

            return InheritsBaseType(type, targetType);
        }

        public static void ValidatePluginType<T>(Type type)
        {
            if (!IsValidPluginType<T>(type))
            {
                throw new InvalidOperationException("Plugin type must inherit type MarshalByRefObject. Implementation must have a constructor with a single paramter of type [IAssemblyResolver]");
            }
        }

        private static bool InheritsBaseType(Type type, Type inheritedType)
        {
            // Walks up the base chain comparing each BaseType's full name. Interfaces have been
            // excluded earlier by IsConcrete.
            while (type != null && type != typeof(object))
            {
                if (type.BaseType.FullName == inheritedType.FullName)
                {
                    return true;
                }

                type = type.BaseType;
            }

            return false;
        }

        private static bool IsConcrete(Type type) => !type.IsInterface && !type.IsAbstract;
    }
}
