/*
 * TapiException subtype classified as Other, with constructors that only forward to the base;
 * having no fields, it is told apart from other failures by its type alone.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class FileSkippedException : TapiException
	{
		public FileSkippedException()
		{
		}

		public FileSkippedException(string message)
			: base(message)
		{
		}

		public FileSkippedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FileSkippedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Other;
	}
}
