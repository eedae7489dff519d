/*
 * Extends Response with a typed Value, which is settable, unlike the base properties.
 */
using System;

namespace Relativity.Import.V1
{
	[Serializable]
	public class ValueResponse<T> : Response
	{
		public ValueResponse(Guid importJobID, bool isSuccess, string errorMessage, string errorCode, T value)
			: base(importJobID, isSuccess, errorMessage, errorCode)
		{
			Value = value;
		}

		public T Value { get; set; }

		/// <summary>
		/// TX is independent of the class's T, so the return type depends on TX alone.
		/// </summary>
		public static ValueResponse<TX> CreateForSuccess<TX>(Guid importJobID, TX value)
		{
			return new ValueResponse<TX>(importJobID, true, string.Empty, string.Empty, value);
		}
	}
}
