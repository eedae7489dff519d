/*
 * Converts between enum values and text, using DescriptionAttribute where present. GetDescription
 * maps a value to its description or its name. Both ToEnum overloads first try Enum.TryParse on
 * the input and only then scan each defined value for a description equal to the text; one
 * overload throws on failure and the other returns a default. HasAnyFlags is true when the source
 * has at least one of the given flags.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace VELMELIA.GenUtils.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Falls back to the name; flag combinations or undefined values have no field, so field is
        /// null and this throws.
        /// </summary>
        public static string GetDescription(this Enum enumValue)
        {
            var name = enumValue.ToString();
            var field = enumValue.GetType().GetField(name);

            var description =
                field.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? name;
        }

        /// <summary>
        /// With no flags given, Any returns false; a zero-valued flag always counts as present,
        /// because HasFlag of zero is true.
        /// </summary>
        public static bool HasAnyFlags(this Enum source, params Enum[] flags) => flags.Any(source.HasFlag);

        public static T ToEnum<T>(this string enumStringValue) where T : struct, Enum
        {
            // TryParse accepts member names and numeric strings, case-sensitively here; a numeric
            // string succeeds even when no member has that value, e.g. "99".
            if (Enum.TryParse(enumStringValue, out T ed))
            {
                return ed;
            }

            var enumType = typeof(T);

            // Any exception thrown during the reflection scan is discarded, so the caller only
            // ever sees the ArgumentException below.
            try
            {
                // The description comparison is exact and case-sensitive, and the first member in
                // GetValues order whose description matches is returned.
                foreach (T item in Enum.GetValues(enumType))
                {
                    var descriptionAttribute = enumType.GetField(item.ToString())
                        .GetCustomAttribute<DescriptionAttribute>();

                    if (descriptionAttribute != null && enumStringValue == descriptionAttribute.Description)
                    {
                        return item;
                    }
                }
            }
            catch
            {
            }

            throw new ArgumentException("Cannot convert " + enumStringValue + " to " + enumType.ToString(),
                nameof(enumStringValue));
        }

        public static T ToEnum<T>(this string enumStringValue, T defaultValue) where T : struct, Enum
        {
            // A null input returns the default before parsing, whereas the other overload ends in
            // the ArgumentException for null.
            if (enumStringValue == null)
            {
                return defaultValue;
            }

            if (Enum.TryParse(enumStringValue, out T ed))
            {
                return ed;
            }

            try
            {
                var enumType = typeof(T);

                foreach (T item in Enum.GetValues(enumType))
                {
                    var descriptionAttribute = enumType.GetField(item.ToString())
                        .GetCustomAttribute<DescriptionAttribute>();

                    if (descriptionAttribute != null && enumStringValue == descriptionAttribute.Description)
                    {
                        return item;
                    }
                }
            }
            catch
            {
            }

            // Reached when no name, number or description matches, or when the scan throws.
            return defaultValue;
        }
    }
}
