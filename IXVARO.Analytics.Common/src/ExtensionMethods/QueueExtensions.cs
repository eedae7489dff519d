/*
 * Adds lazy draining helpers for Queue and ConcurrentQueue and a bulk enqueue; items leave the
 * queue only as the caller enumerates, so stopping early leaves the rest queued.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
	public static class QueueExtensions
	{
		public static IEnumerable<T> DequeueAll<T>(this ConcurrentQueue<T> self)
		{
			while (self.Any())
			{
				T item;

				// Stops if another consumer emptied the queue between the Any check and this
				// dequeue.
				if (self.TryDequeue(out item))
				{
					yield return item;
				}
				else
				{
					yield break;
				}
			}
		}

		public static IEnumerable<T> DequeueAll<T>(this Queue<T> self)
		{
			while (self.Any())
			{
				yield return self.Dequeue();
			}
		}

		public static IEnumerable<T> Dequeue<T>(this Queue<T> self, int count)
		{
			for (int i = 0; i < count && self.Count > 0; i++)
			{
				yield return self.Dequeue();
			}
		}

		public static void EnqueueAll<T>(this Queue<T> self, IEnumerable<T> input)
		{
			input.Iterate(x => self.Enqueue(x));
		}
	}
}
