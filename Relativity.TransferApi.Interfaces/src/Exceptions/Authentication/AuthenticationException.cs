/*
 * Authentication failure exception reported under ClientConfiguration that can also carry the hash
 * code of the token involved.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions.Authentication
{
	[Serializable]
	public class AuthenticationException : TapiException
	{
		/// <summary>
		/// Zero unless the three-argument constructor sets it; it is not written by GetObjectData,
		/// so a deserialized instance also reads zero.
		/// </summary>
		internal int TokenHashCode { get; }

		public AuthenticationException(string message) : base(message)
		{
		}

		public AuthenticationException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public AuthenticationException(string message, Exception innerException, int tokenHashCode) : base(message, innerException)
		{
			this.TokenHashCode = tokenHashCode;
		}

		public AuthenticationException() : base()
		{
		}

		protected AuthenticationException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
