/*
 * Two sealed, serializable exception types that share one constructor chain, with every public
 * overload ending at the message-and-inner form.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
	/// <summary>
	/// Sealed, with the same constructor chain as the other Ixvaro exceptions.
	/// </summary>
	[Serializable]
	public sealed class PopulateIxvaroException: Exception
	{
		public PopulateIxvaroException() : this(null)
		{

		}

		public PopulateIxvaroException(string message) : this(message, null)
		{

		}

		public PopulateIxvaroException(string message, Exception innerException) : base(message, innerException)
		{

		}

		PopulateIxvaroException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}

	/// <summary>
	/// Same shape as PopulateIxvaroException. Only the type differs, so catch clauses can tell the
	/// two apart.
	/// </summary>
	[Serializable]
	public sealed class MaxAttemptsException : Exception
	{
		public MaxAttemptsException() : this(null)
		{

		}
		public MaxAttemptsException(string message) : this(message, null)
		{

		}

		public MaxAttemptsException(string message, Exception innerException) : base(message, innerException)
		{

		}

		/// <summary>
		/// A private serialization constructor for deserializing the sealed type.
		/// </summary>
		MaxAttemptsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}
	}
}
