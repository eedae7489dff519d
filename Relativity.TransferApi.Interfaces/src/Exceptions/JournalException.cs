/*
 * TapiException subtype classified as ClientConfiguration, unlike TapiJournalCorruptedException,
 * which defaults to Disk and can adopt an inner exception's category.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class JournalException : TapiException
	{
		public JournalException()
		{
		}

		public JournalException(string message)
			: base(message)
		{
		}

		public JournalException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected JournalException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
