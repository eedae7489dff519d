/*
 * Exception type deriving directly from Exception, not LicensingCoreException, so handlers for
 * that base miss it; it offers default, message, wrapping and serialization constructors.
 */
using System;
using System.Runtime.Serialization;
using IXVARO.Licensing.Common.Strings;

namespace IXVARO.Licensing
{
	[Serializable]
	public class AlreadyDeactivatedException : Exception
	{
		/// <summary>
		/// The default message comes from the Exceptions string resource rather than from the
		/// caller.
		/// </summary>
		public AlreadyDeactivatedException() : base(Exceptions.AlreadyDeactivatedException) { }

		public AlreadyDeactivatedException(string message) : base(message) { }

		public AlreadyDeactivatedException(string message, Exception inner) : base(message, inner) { }

		protected AlreadyDeactivatedException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
