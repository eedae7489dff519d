/*
 * Exception carrying the license test result that blocked a workflow, with a fixed message.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.Domain.Licensing
{
	[Serializable]
	public class LicenseResultException : Exception
	{
		/// <summary>
		/// Set only by the public constructor; callers can inspect its Status and Message.
		/// </summary>
		public LicenseTestResult Result { get; }

		public LicenseResultException(LicenseTestResult result) : base("Unable to use workflow, not licensed")
		{
			Result = result;
		}

		protected LicenseResultException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
