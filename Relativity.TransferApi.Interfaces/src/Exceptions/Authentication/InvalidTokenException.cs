/*
 * Sealed authentication exception whose constructors all pass straight to AuthenticationException,
 * inheriting its ClientConfiguration category and optional token hash code.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions.Authentication
{
	[Serializable]
	public sealed class InvalidTokenException : AuthenticationException
	{
		public InvalidTokenException(string message) : base(message)
		{
		}

		public InvalidTokenException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public InvalidTokenException(string message, Exception innerException, int tokenHashCode) : base(message, innerException, tokenHashCode)
		{
		}

		public InvalidTokenException() : base()
		{
		}

		/// <summary>
		/// Private because the class is sealed; the serializer still reaches it.
		/// </summary>
		private InvalidTokenException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
		{
		}
	}
}
