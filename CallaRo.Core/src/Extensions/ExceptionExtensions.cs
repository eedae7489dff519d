/*
 * Walks an exception and then its InnerException chain, starting with the exception itself, and
 * returns the first link that is of the requested type and passes an optional predicate. The
 * ContainsInner overloads and the predicate-less TryGetInner all delegate to the predicate form of
 * TryGetInner; the predicate-less forms pass a predicate that accepts every candidate.
 */
using System;

namespace CallaRo.Core.Extensions
{
	internal static class ExceptionExtensions
	{
		public static bool ContainsInner<TException>(this Exception exception)
			where TException : Exception
		{
			return TryGetInner(exception, out TException _);
		}

		public static bool ContainsInner<TException>(this Exception exception, Func<TException, bool> predicate)
			where TException : Exception
		{
			return TryGetInner(exception, out TException _, predicate);
		}

		public static bool TryGetInner<TException>(this Exception exception, out TException ex, Func<TException, bool> predicate)
			where TException : Exception
		{
			// The out value stays null on a miss, so callers must check the returned bool before
			// using it.
			ex = null;
			Exception current = exception;

			do
			{
				TException innerEx = current as TException;

				if (innerEx != null && predicate(innerEx))
				{
					ex = innerEx;
					return true;
				}

				// A link of the right type that fails the predicate does not stop the search;
				// deeper inner exceptions are still tested.
				current = current.InnerException;
			}
			while (current != null);

			return false;
		}

		public static bool TryGetInner<TException>(this Exception exception, out TException ex)
			where TException : Exception
		{
			return TryGetInner(exception, out ex, AlwaysTrue);
		}

		/// <summary>
		/// Takes Exception rather than TException, so the method group converts to
		/// Func&lt;TException, bool&gt; for any exception type.
		/// </summary>
		private static bool AlwaysTrue(Exception value)
		{
			return true;
		}
	}
}
