using System;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <summary>
	/// Internal TapiException subtype classified as ClientConfiguration, with three constructors
	/// forwarding to the base and no serialization constructor.
	/// </summary>
	internal class ForbiddenException : TapiException
	{
		public ForbiddenException(string message)
			: base(message)
		{
		}

		public ForbiddenException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ForbiddenException()
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
