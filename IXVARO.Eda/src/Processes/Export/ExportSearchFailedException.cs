/*
 * Exception type for an export whose required saved searches did not complete; it offers the
 * standard constructors, including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Processes.Export
{
    [Serializable]
    public class ExportSearchFailedException : Exception
    {
        public ExportSearchFailedException() { }
        public ExportSearchFailedException(string message) : base(message) { }

        public ExportSearchFailedException(string message, Exception inner) : base(message, inner) { }

        protected ExportSearchFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
