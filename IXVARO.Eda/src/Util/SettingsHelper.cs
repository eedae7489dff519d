using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace IXVARO.Eda.Util
{
    /// <summary>
    /// Turns settings properties (case properties, shared properties) into the text stored in
    /// their tables and back.
    /// </summary>
    public static class SettingsHelper
    {
        private const char ListSeparator = ';';

        /// <summary>
        /// The property's value as stored text: invariant culture, enums by name, dates round-trip,
        /// string lists joined by ';'.
        /// </summary>
        public static string GetPropertyInfoValue(object instance, PropertyInfo property)
        {
            var value = property.GetValue(instance, null);
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case string text:
                    return text;
                case IEnumerable<string> list:
                    return string.Join(ListSeparator.ToString(), list);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// The stored text converted to the property's type, or null when it does not convert.
        /// </summary>
        public static object CastStoredPropertyValue(this string value, Type propertyType)
        {
            if (value == null)
                return null;
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            try
            {
                if (type == typeof(string))
                    return value;
                if (type == typeof(List<string>))
                    return value.Split(new[] { ListSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (type.IsEnum)
                    return Enum.Parse(type, value, true);
                if (type == typeof(DateTime))
                    return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
