/*
 * Path validation exception classified as ClientConfiguration that can carry the offending
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class InvalidPathCharactersException : TapiException
	{
		/// <summary>
		/// Set only by the two constructors that take a character sequence, and null otherwise; the
		/// reference is stored as given, so a lazy sequence is enumerated only when read. It is not
		/// serialized, so a deserialized instance reads null.
		/// </summary>
		public IEnumerable<char> InvalidCharacters { get; }

		public InvalidPathCharactersException(string message) : base(message)
		{
		}

		public InvalidPathCharactersException(string message, IEnumerable<char> invalidCharacters) : base(message)
		{
			this.InvalidCharacters = invalidCharacters;
		}

		public InvalidPathCharactersException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public InvalidPathCharactersException(string message, Exception innerException, IEnumerable<char> invalidCharacters) : base(message, innerException)
		{
			this.InvalidCharacters = invalidCharacters;
		}

		public InvalidPathCharactersException()
		{
		}

		protected InvalidPathCharactersException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
