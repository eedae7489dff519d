/*
 * A sealed, serializable exception type with the same constructor chain as the other sealed types.
 * A null message falls back to the base Exception's default text.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
	[Serializable]
	public sealed class IxvaroIntegrationException: Exception
	{
		public IxvaroIntegrationException() : this(null)
		{

		}

		public IxvaroIntegrationException(string message) : this(message, null)
		{

		}

		public IxvaroIntegrationException(string message, Exception innerException) : base(message, innerException)
		{

		}

		IxvaroIntegrationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
}
