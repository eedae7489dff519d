/*
 * LicensingCoreException that wraps an inner exception under the fixed message
 * "GenerateRevocationPermissionTicket failed."; the three-argument constructor chains to the
 * one-argument one, and the protected constructor supports serialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class GeneratePermissionTicketException : LicensingCoreException
	{
		public GeneratePermissionTicketException(Exception innerException)
		: base("GenerateRevocationPermissionTicket failed.", innerException)
		{
			// Nothing to do.
		}

		public GeneratePermissionTicketException(string activationId, string licenseKey, Exception innerException)
		: this(innerException)
		{
			// Nothing to do.
		}

		protected GeneratePermissionTicketException(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			// Nothing to do.
		}
	}
}
