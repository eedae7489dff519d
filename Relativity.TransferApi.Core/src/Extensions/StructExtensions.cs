/*
 * Adds HasNoValue, the negation of HasValue, for nullable value types.
 */
using System;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class StructExtensions
	{
		public static bool HasNoValue<T>(this Nullable<T> type) where T : struct => !type.HasValue;
	}
}
