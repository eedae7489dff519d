/*
 * Merges entries into dictionaries in several ways: overwrite, add only when absent, copy from a
 * NameValueCollection, or union where existing keys win.
 */
namespace Relativity.TransferApi.Core.Extensions
{
	using System.Collections.Generic;
	using System.Collections.Specialized;

	internal static class DictionaryExtensions
	{
		public static void AddOrUpdate<TType, TVType>(this IDictionary<TType, TVType> dictionary, KeyValuePair<TType, TVType> pair)
		{
			dictionary.AddOrUpdate(pair.Key, pair.Value);
		}

		public static void AddOrUpdate<TType, TVType>(this IDictionary<TType, TVType> dictionary, TType key, TVType value)
		{
			dictionary[key] = value;
		}

		/// <summary>
		/// Unlike AddOrUpdate, this leaves an existing value untouched.
		/// </summary>
		public static void TryAdd<TType, TVType>(this IDictionary<TType, TVType> dictionary, TType key, TVType value)
		{
			if (dictionary.ContainsKey(key))
			{
				return;
			}

			dictionary[key] = value;
		}

		/// <summary>
		/// Each key's values come back as one comma-joined string, and a null key in the collection
		/// makes Add throw.
		/// </summary>
		public static IDictionary<string, string> ToDictionary(this NameValueCollection col)
		{
			IDictionary<string, string> dictionary = new Dictionary<string, string>();
			foreach (string key in col.AllKeys)
			{
				dictionary.Add(key, col[key]);
			}

			return dictionary;
		}

		/// <summary>
		/// Target values are kept on conflicting keys, so only keys new to target are copied from
		/// source.
		/// </summary>
		public static void Union<TKey, TValue>(this IDictionary<TKey, TValue> target, IReadOnlyDictionary<TKey, TValue> source)
		{
			foreach (KeyValuePair<TKey, TValue> pair in source)
			{
				if (!target.ContainsKey(pair.Key))
				{
					target.Add(pair.Key, pair.Value);
				}
			}
		}
	}
}
