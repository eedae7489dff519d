using System;
using System.Runtime.Serialization;

namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <summary>
    /// This exception that will be thrown when the
    /// input path contains unacceptable characters.
    /// </summary>
    [Serializable]
    public class InvalidPathCharacterException : Exception
    {
        public InvalidPathCharacterException()
        {
        }

        public InvalidPathCharacterException(string message) : base(message)
        {
        }

        public InvalidPathCharacterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor needed for the [Serializable] exception to round-trip.
        /// </summary>
        protected InvalidPathCharacterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
