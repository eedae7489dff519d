/*
 * TapiException subtype reported under the Unknown category, the one
 * FailToAllocateMemoryCellException also uses; its constructors forward to the base and add no
 * state.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class UnknownTransferException : TapiException
	{
		public UnknownTransferException(string message)
			: base(message)
		{
		}

		public UnknownTransferException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public UnknownTransferException()
		{
		}

		protected UnknownTransferException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Unknown;
	}
}
