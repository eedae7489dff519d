/*
 * LicensingCoreException with the standard four constructors and no added state; the parameterless
 * form leaves the message to the base Exception default.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	public class NotConnectedException : LicensingCoreException
	{
		public NotConnectedException()
		{
		}

		public NotConnectedException(string message) : base(message)
		{
		}

		public NotConnectedException(string message, Exception inner) : base(message, inner)
		{
		}

		protected NotConnectedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
