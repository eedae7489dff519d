/*
 * Exception carrying the load name, the DocId (null for failures not tied to one document) and a
 * timestamp supplied by the caller; the engine passes DateTime.Now, so the timestamp is local
 * time.
 */
using System;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
	public class IngestionException : Exception
	{
		private readonly string _loadName;
		private readonly string _docId;
		private readonly DateTime _timestamp;

		public IngestionException(string loadName, string message, string docId, DateTime timestamp, Exception innerException) : base(message, innerException)
		{
			_loadName = loadName;
			_docId = docId;
			_timestamp = timestamp;
		}

		public string LoadName
		{
			get { return _loadName; }
		}
		
		public DateTime Timestamp
		{
			get { return _timestamp; }
		}

		public string DocId
		{
			get { return _docId; }
		}
	}
}
