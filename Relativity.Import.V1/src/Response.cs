/*
 * Immutable result of an import call, carrying the job ID, a success flag and error details.
 */
using System;

namespace Relativity.Import.V1
{
	public class Response
	{
		public Response(Guid importJobID, bool isSuccess, string errorMessage, string errorCode)
		{
			ImportJobID = importJobID;
			IsSuccess = isSuccess;
			ErrorMessage = errorMessage;
			ErrorCode = errorCode;
		}

		public bool IsSuccess { get; }
		public string ErrorMessage { get; }
		public string ErrorCode { get; }
		public Guid ImportJobID { get; }

		public static Response CreateForSuccess(Guid importJobID)
		{
			// Success responses use empty strings, not null, for the error message and code.
			return new Response(importJobID, true, string.Empty, string.Empty);
		}
	}
}
