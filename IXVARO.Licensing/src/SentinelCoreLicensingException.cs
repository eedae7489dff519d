/*
 * LicensingCoreException that wraps an RMS LicensingException, copying its message as the
 * exception message and its status code into ErrorCode, and logging both with the RMS exception's
 * details at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using VELMELIA.Logging;
using com.fenrotia.licensing;
namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class SentinelCoreLicensingException : LicensingCoreException
	{
		#region Constructors
		protected SentinelCoreLicensingException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Nothing to do.
		}

		internal SentinelCoreLicensingException()
		{
		}

		/// <summary>
		/// A bare status code is wrapped in a new LicensingException with the text "Unexpected
		/// result code.", so it follows the same copy and log path.
		/// </summary>
		internal SentinelCoreLicensingException(int statusCode)
		: this(new LicensingException(statusCode, "Unexpected result code."))
		{
		}

		internal SentinelCoreLicensingException(LicensingException rmsException)
		: base(rmsException.getMessage())
		{
			ErrorCode = rmsException.getStatusCode();
			Log.Error("SentinelCoreLicensingException UnHandleLicensingException \r\n ErrorCode: {0} \r\n RMS Error Message: {1} \r\n Exception {2}", ErrorCode, rmsException.getMessage(), rmsException.ToLogMessage());
		}
		#endregion

		#region Properties
		/// <summary>
		/// Holds the RMS status code; it stays 0 when built through the parameterless constructor.
		/// </summary>
		public int ErrorCode { get; private set; }
		#endregion
	}
}
