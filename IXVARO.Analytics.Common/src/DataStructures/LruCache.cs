/*
 * Caches values by key up to a fixed size and evicts the entry with the oldest timestamp when a
 * new key arrives while full. Each entry is stamped with DateTime.Now when it is created and again
 * on every successful TryGetValue. Lookups share a read lock, while Add holds the write lock for
 * both the check and any eviction. Adding a key that is already present leaves its old value in
 * place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IXVARO.Analytics.Common.DataStructures
{
	public class LruCache<TKey, TValue>
	{
		private readonly int _cacheSize;

		private readonly Dictionary<TKey, CacheEntry<TValue>> _cache = new Dictionary<TKey, CacheEntry<TValue>>();

		// ReSharper disable once UseObjectOrCollectionInitializer
		private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

		public LruCache(int cacheSize)
		{
			_cacheSize = cacheSize;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			_lock.EnterReadLock();
			try
			{
				CacheEntry<TValue> entry;

				if (_cache.TryGetValue(key, out entry))
				{
					entry.Touch();
					value = entry.Value;
					return true;
				}

				value = default(TValue);
				return false;
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		public void Add(TKey key, TValue value)
		{
			_lock.EnterWriteLock();
			try
			{
				// An existing key keeps its old value and timestamp; the new value is dropped.
				if (_cache.ContainsKey(key))
				{
					// Quit while we're ahead
					return;
				}

				// Eviction runs only when Count equals the size exactly, and the insert that
				// follows brings Count back to that size.
				if (_cache.Count == _cacheSize)
				{
					EvictOldestItem();
				}

				_cache.Add(key, new CacheEntry<TValue>(value));
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Sorts every entry by timestamp on each eviction and removes the first key after sorting,
		/// so the cost grows with the cache size.
		/// </summary>
		private void EvictOldestItem()
		{
			// Assume _lock.EnterWriteLock() already got called
			var toRemove = _cache
				.OrderBy(kvp => kvp.Value.Timestamp)
				.Select(kvp => kvp.Key)
				.First();

			_cache.Remove(toRemove);
		}

		private class CacheEntry<T>
		{
			private readonly T _value;
			private DateTime _timestamp;

			public CacheEntry(T value)
			{
				_value = value;
				Touch();
			}

			public T Value
			{
				get { return _value; }
			}

			public DateTime Timestamp
			{
				get { return _timestamp; }
			}

			public void Touch()
			{
				_timestamp = DateTime.Now;
			}
		}
	}
}
