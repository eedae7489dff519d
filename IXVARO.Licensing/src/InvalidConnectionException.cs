/*
 * LicensingCoreException with the standard four constructors and no added state; the parameterless
 * form leaves the message to the base Exception default.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	public class InvalidConnectionException : LicensingCoreException
	{
		public InvalidConnectionException()
		{
		}

		public InvalidConnectionException(string message) : base(message)
		{
		}

		public InvalidConnectionException(string message, Exception inner) : base(message, inner)
		{
		}

		protected InvalidConnectionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
