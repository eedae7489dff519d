using System;
using System.Runtime.Serialization;
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.ClientConfiguration"/>
	[Serializable]
	public class ConflictDestinationException : TapiException
	{
		/// <inheritdoc />
		public ConflictDestinationException()
			: this(Resources.PathConflictException)
		{
		}

		/// <inheritdoc />
		public ConflictDestinationException(Exception innerException)
			: this(Resources.PathConflictException, innerException)
		{
		}

		/// <inheritdoc />
		public ConflictDestinationException(string message)
		: base(message)
		{
		}

		/// <inheritdoc />
		public ConflictDestinationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		protected ConflictDestinationException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
