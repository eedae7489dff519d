using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.NoDataAccess"/>
	[Obsolete("This exception has been replaced with IOTapiException and will be removed in the future.")]
	[Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Code Quality", "IDE0079:Remove unnecessary suppression", Justification = "Existing name conflict with ASN device properties. Rename later without this suppression.")]
	public class DeviceNotReadyException : TapiException
	{
		/// <inheritdoc />
		public DeviceNotReadyException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public DeviceNotReadyException()
		{
		}

		/// <inheritdoc />
		public DeviceNotReadyException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		protected DeviceNotReadyException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.NoDataAccess;
	}
}
