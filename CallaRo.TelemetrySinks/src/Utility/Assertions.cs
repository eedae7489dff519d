/*
 * Argument guards used as extension methods: they throw ArgumentNullException for null and
 * ArgumentException for a null or empty string, naming the argument.
 */
using System;
using CallaRo.Core.Properties;

namespace CallaRo.TelemetrySinks.Utility
{
	internal static class Assertions
	{
		internal static void RequireNonNull<TValue>(this TValue value, string argumentName) where TValue : class
		{
			if (value == null)
			{
				throw new ArgumentNullException(argumentName);
			}
		}

		internal static void RequireNonNullOrEmpty(this string value, string argumentName)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentException(Resources.ValueCanonotBeNullOrEmpty, argumentName);
			}
		}
	}
}
