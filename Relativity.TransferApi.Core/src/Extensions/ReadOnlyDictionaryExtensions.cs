/*
 * Copies a read-only dictionary into a new Dictionary whose values are null, one of the listed
 * string or numeric types kept as they are, or otherwise their ToString text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class ReadOnlyDictionaryExtensions
	{
		private static readonly IList<Type> _IGNORE_CAST_TO_STRING_TYPES = new List<Type>
																				{
																					typeof(string), typeof(uint), typeof(int), typeof(long)
																					, typeof(ulong), typeof(double), typeof(float)
																				};

		public static Dictionary<TKey, object> ToDictionaryWithSerializationSafeValues<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> source)
			=> source.ToDictionary(
				x => x.Key,
				x =>
				{
					TValue value = x.Value;
					if (value == null)
					{
						return null;
					}

					Type type = value.GetType();
					// Matching is by exact runtime type, so bool, decimal or Guid values become
					// strings; e.g. {a:5, b:true} yields 5 and "True".
					if (!_IGNORE_CAST_TO_STRING_TYPES.Contains(type))
					{
						return value.ToString();
					}

					return (object)value;
				});
	}
}
