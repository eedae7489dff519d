/*
 * LicensingCoreException that wraps an inner exception under the fixed message
 * "UploadRevocationProof failed."; the three-argument constructor chains to the one-argument one,
 * and the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class UploadRevocationProofException : LicensingCoreException
	{
		public UploadRevocationProofException(Exception innerException)
		: base("UploadRevocationProof failed.", innerException)
		{
			// Nothing to do.
		}

		public UploadRevocationProofException(string activationId, string licenseKey, Exception innerException)
		: this(innerException)
		{
			// Nothing to do.
		}

		protected UploadRevocationProofException(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			// Nothing to do.
		}
	}
}
