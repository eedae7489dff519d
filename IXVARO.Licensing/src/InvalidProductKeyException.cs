/*
 * LicensingCoreException for a rejected product key, wrapping the cause, with or without the key
 * in the message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class InvalidProductKeyException : LicensingCoreException
	{
		/// <summary>
		/// The key is shown in brackets, so key ABC gives "Invalid product key specified [ABC]".
		/// </summary>
		public InvalidProductKeyException(string productKey, Exception innerException)
		: base(string.Format("Invalid product key specified [{0}]", productKey), innerException)
		{
			// Nothing to do.
		}

		public InvalidProductKeyException(Exception innerException)
		: base("Invalid product key specified", innerException)
		{
			// Nothing to do.
		}

		protected InvalidProductKeyException(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			// Nothing to do.
		}
	}
}
