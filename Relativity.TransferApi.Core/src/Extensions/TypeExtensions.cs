/*
 * Reflection helpers that read an object's public properties into a dictionary and set a property
 * by name regardless of its access level.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class TypeExtensions
	{
		internal static IDictionary<string, object> GetPublicProperties<T>(this T type)
		{
			// Uses the runtime type rather than T, so properties of a derived type are included;
			// an indexed property would make GetValue throw.
			PropertyInfo[] properties = type.GetType().GetProperties();
			var dictionary = new Dictionary<string, object>();
			foreach (PropertyInfo item in properties)
			{
				object value = item.GetValue(type, Array.Empty<object>());
				dictionary.Add(item.Name, value);
			}

			return dictionary;
		}

		public static void SetPrivatePropertyValue<T>(this object obj, string propName, T val)
		{
			Type t = obj.GetType();
			// The lookup includes non-public instance properties, and a missing name throws before
			// InvokeMember runs.
			if (t.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null)
			{
				throw new ArgumentOutOfRangeException("propName", $"Property {propName} was not found in Type {obj.GetType().FullName}");
			}

			t.InvokeMember(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty, null, obj, new object[] { val });
		}
	}
}
