/*
 * Event data that names a document and a message for an export error. Both values are stored
 * exactly as passed, without null checks, and are read-only.
 */
using System;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    public class ExportErrorEventArgs : EventArgs
    {
        private readonly string _docId;
        private readonly string _message;

        public ExportErrorEventArgs(string docId, string message)
        {
            _docId = docId;
            _message = message;
        }

        public string Message
        {
            get { return _message; }
        }

        public string DocId
        {
            get { return _docId; }
        }
    }
}
