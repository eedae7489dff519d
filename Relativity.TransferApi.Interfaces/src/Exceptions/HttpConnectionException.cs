/*
 * HTTP failure exception that can carry a status code and derives its failure category from that
 * code.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class HttpConnectionException : TapiException
	{
		/// <summary>
		/// Only the message-and-status constructor sets it; otherwise it is zero, which matches
		/// neither case below and so maps to Network, as does a deserialized instance, since it is
		/// not serialized.
		/// </summary>
		public HttpStatusCode StatusCode { get; }

		public HttpConnectionException(string message)
			: base(message)
		{
		}

		public HttpConnectionException(string message, HttpStatusCode statusCode)
			: base(message)
		{
			this.StatusCode = statusCode;
		}

		public HttpConnectionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public HttpConnectionException()
		{
		}

		protected HttpConnectionException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory
		{
			get
			{
				// Example: 407 gives ClientConfiguration, 503 gives RelOneInfrastructure, and any
				// other code, such as 404, gives Network.
				switch (this.StatusCode)
				{
					case HttpStatusCode.ProxyAuthenticationRequired:
						return FailureCategory.ClientConfiguration;
					case HttpStatusCode.ServiceUnavailable:
						return FailureCategory.RelOneInfrastructure;
					default:
						return FailureCategory.Network;
				}
			}
		}
	}
}
