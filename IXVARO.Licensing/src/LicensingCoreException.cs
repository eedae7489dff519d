/*
 * Base type for most exceptions in this namespace; it adds nothing to Exception beyond the four
 * standard constructors, so catching it catches those subtypes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class LicensingCoreException : Exception
	{
		public LicensingCoreException()
		{
		}

		public LicensingCoreException(string message) : base(message)
		{
		}

		public LicensingCoreException(string message, Exception inner) : base(message, inner)
		{
		}

		protected LicensingCoreException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
