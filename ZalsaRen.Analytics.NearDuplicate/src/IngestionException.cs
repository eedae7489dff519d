/*
 * Exception that carries the id of the document whose ingestion failed; the two-argument
 * constructor chains to the three-argument one with a null inner exception.
 */
using System;
namespace ZalsaRen.Analytics.NearDuplicate
{
    public class IngestionException : Exception
    {
        readonly string _docId;

        public string DocId { get { return _docId; } }

        public IngestionException(string docId, string message) :
            this(docId, message, null)
        {
        }

        public IngestionException(string docId, string message, Exception innerException) :
            base(message, innerException)
        {
            _docId = docId;
        }
    }
}
