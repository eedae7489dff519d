using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Thrown when MaxBatchSize falls outside 50 to 500; it derives from ReviewCreationException,
    /// so handlers for that type also catch it.
    /// </summary>
    [Serializable]
    public class InvalidBatchSizeException : ReviewCreationException
    {
        /// <summary>
        /// Creates a new <see cref="InvalidBatchSizeException"/> instance with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public InvalidBatchSizeException(string message) : base(message) { }

        /// <summary>
        /// Creates a new <see cref="InvalidBatchSizeException"/> instance with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="inner">Specifies the inner exception</param>
        public InvalidBatchSizeException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Creates a new <see cref="InvalidBatchSizeException"/> instance with a specified error message.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected InvalidBatchSizeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
