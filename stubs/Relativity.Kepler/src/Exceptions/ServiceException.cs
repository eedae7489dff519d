// Stand-in for the service runtime's exceptions (Relativity.Services.Exceptions): what a service
// call throws when the service refuses or fails a request.
using System;

namespace Relativity.Services.Exceptions
{
	public class ServiceException : Exception
	{
		public ServiceException(string message) : base(message)
		{
		}

		public ServiceException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>The service rejected the request as invalid (HTTP 400); sending it again fails again.</summary>
	public class ValidationException : ServiceException
	{
		public ValidationException(string message) : base(message)
		{
		}
	}

	/// <summary>A model could not be turned into or read from its wire form.</summary>
	public class ServiceSerializationException : ServiceException
	{
		public ServiceSerializationException(string message) : base(message)
		{
		}
	}
}
