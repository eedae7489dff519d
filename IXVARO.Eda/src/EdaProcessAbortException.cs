/*
 * A distinct serializable exception type that callers can catch apart from other failures; it
 * carries no data beyond the message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
    [Serializable]
    public class EdaProcessAbortException : Exception
    {
        public EdaProcessAbortException() { }
        public EdaProcessAbortException(string message) : base(message) { }
        public EdaProcessAbortException(string message, Exception inner) : base(message, inner) { }
        protected EdaProcessAbortException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
