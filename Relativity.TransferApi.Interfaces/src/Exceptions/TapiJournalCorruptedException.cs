/*
 * Journal corruption exception whose category defaults to Disk but defers to an inner
 * TapiException.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class TapiJournalCorruptedException : TapiException
	{
		public TapiJournalCorruptedException()
		{
		}

		public TapiJournalCorruptedException(string message)
			: base(message)
		{
		}

		public TapiJournalCorruptedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected TapiJournalCorruptedException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory
		{
			get
			{
				// Example: an inner HttpConnectionException with status 503 gives
				// RelOneInfrastructure, an inner QuotaExceededException gives Disk, and a non-Tapi
				// inner exception falls back to Disk.
				if (this.InnerException is TapiException innerTapiException)
				{
					return innerTapiException.FailureCategory;
				}

				return FailureCategory.Disk;
			}
		}
	}
}
