using System;
using System.Runtime.Serialization;

namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <summary>
    /// This exception that will be thrown when the input path is somehow invalid.
    /// </summary>
    public class InvalidPathException : Exception
    {
        public InvalidPathException()
        {
        }

        public InvalidPathException(string message) : base(message)
        {
        }

        public InvalidPathException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor; it restores the state from SerializationInfo.
        /// </summary>
        protected InvalidPathException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
