/*
 * Pairs a DocId with an optional IngestionException. The one-argument constructor means no error,
 * and a null DocId throws ArgumentNullException.
 */
using System;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
	class IngestionResult
	{
		private readonly string _docId;
		private readonly IngestionException _error;

		public IngestionResult(string docId) : this(docId, null)
		{
		}

		public IngestionResult(string docId, IngestionException error)
		{
			if (docId == null)
				throw new ArgumentNullException("docId");

			_docId = docId;
			_error = error;
		}

		public string DocId
		{
			get { return _docId; }
		}

		public IngestionException Error
		{
			get { return _error; }
		}
	}
}
