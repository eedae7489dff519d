/*
 * Exception type deriving directly from Exception, not LicensingCoreException, so handlers for
 * that base miss it; it offers the usual four constructors.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	public class CannotActivateException : Exception
	{
		/// <summary>
		/// No message is passed, so the base Exception default text applies.
		/// </summary>
		public CannotActivateException() { }

		public CannotActivateException(string message) : base(message) { }

		public CannotActivateException(string message, Exception inner) : base(message, inner) { }

		protected CannotActivateException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
