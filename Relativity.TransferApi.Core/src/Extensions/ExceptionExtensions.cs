/*
 * Walks an exception's InnerException chain, outermost first, looking for a type or predicate
 * match, and checks an IOException's low HResult word. Only the single InnerException link is
 * followed, so an AggregateException's later inner exceptions are not visited.
 */
namespace Relativity.TransferApi.Core.Extensions
{
	using System;
	using System.IO;

	internal static class ExceptionExtensions
	{
		public static bool ContainsException<TException>(this Exception exception)
			where TException : Exception
		{
			return TryGetException<TException>(exception, out _);
		}

		public static bool TryGetException<TException>(this Exception exception, out TException ex)
			where TException : Exception
		{
			ex = default(TException);
			Exception exceptionItem = exception;
			do
			{
				if (exceptionItem is TException)
				{
					ex = exceptionItem as TException;
					return true;
				}

				exceptionItem = exceptionItem?.InnerException;
			}
			while (exceptionItem != null);

			return false;
		}

		/// <summary>
		/// On a false result, ex may still hold the last exception of the right type that failed
		/// the predicate.
		/// </summary>
		public static bool TryGetException<TException>(this Exception exception, Predicate<TException> predicate, out TException ex)
			where TException : Exception
		{
			ex = default(TException);
			Exception exceptionItem = exception;
			do
			{
				if (exceptionItem is TException)
				{
					ex = exceptionItem as TException;
					if (predicate(ex))
					{
						return true;
					}
				}

				exceptionItem = exceptionItem?.InnerException;
			}
			while (exceptionItem != null);

			return false;
		}

		/// <summary>
		/// When exception is null, the predicate is still called once, with null.
		/// </summary>
		public static bool HasSpecificException(this Exception exception, Predicate<Exception> predicate)
		{
			if (predicate == null)
			{
				return false;
			}

			Exception exceptionItem = exception;
			do
			{
				if (predicate(exceptionItem))
				{
					return true;
				}

				exceptionItem = exceptionItem?.InnerException;
			}
			while (exceptionItem != null);

			return false;
		}

		public static bool IsCrcDataErrorCode(this Exception ex)
		{
			const int crcerrcode = 23;
			// Masking keeps the low 16 bits, so an HResult of 0x80070017 gives 0x17, which is 23.
			return ex is IOException && (ex.HResult & 0xFFFF) == crcerrcode;
		}
	}
}
