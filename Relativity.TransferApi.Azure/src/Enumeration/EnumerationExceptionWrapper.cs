/*
 * Yields transfer items one at a time from an async sequence. Any exception raised while advancing
 * the sequence is logged and rethrown as an EnumerationException that carries the original
 * exception as its inner exception.
 */
using System;
using System.Collections.Generic;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;

namespace Relativity.TransferApi.Azure.Enumeration
{
	internal static class EnumerationExceptionWrapper
	{
		public static async IAsyncEnumerable<TransferItem> Wrap(IAsyncEnumerable<TransferItem> listOfItems, ILogger logger)
		{
			await using var enumerator = listOfItems.GetAsyncEnumerator();
			while (true)
			{
				TransferItem current;
				try
				{
					bool items = await enumerator.MoveNextAsync();
					if (!items)
					{
						break;
					}

					current = enumerator.Current;
				}
				catch (Exception ex)
				{
					logger.Error(ex, "Error enumerating");
					throw new EnumerationException(Resources.FailedToEnumerateListOfItemsException, ex);
				}

				// The yield sits outside the try because C# does not allow yield return inside a
				// try block that has a catch clause.
				yield return current;
			}
		}
	}
}
