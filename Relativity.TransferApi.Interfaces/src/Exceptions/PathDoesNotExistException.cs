/*
 * TapiException subtype classified as ClientConfiguration whose parameterless constructor supplies
 * a default message from the assembly resources.
 */
using System;
using System.Runtime.Serialization;
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class PathDoesNotExistException : TapiException
	{
		/// <summary>
		/// Chains to the message constructor with Resources.PathDoesNotExistException, so the
		/// message comes from that resource rather than from the base Exception default.
		/// </summary>
		public PathDoesNotExistException()
			: this(Resources.PathDoesNotExistException)
		{
		}

		public PathDoesNotExistException(string message)
			: base(message)
		{
		}

		public PathDoesNotExistException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected PathDoesNotExistException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
