/*
 * LicensingCoreException carrying the fixed message "Unable to verify machine id." with no inner
 * exception; the protected constructor exists only for serialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class InvalidMachineIdException : LicensingCoreException
	{
		public InvalidMachineIdException()
		: base("Unable to verify machine id.")
		{
			// Nothing to do.
		}

		protected InvalidMachineIdException(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			// Nothing to do.
		}
	}
}
