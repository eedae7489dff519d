using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Exception for review creation
    /// </summary>
    [Serializable]
    public class NotEnoughDocumentsException : ReviewCreationException
    {
        /// <summary>
        /// Creates a new <see cref="NotEnoughDocumentsException"/> instance with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public NotEnoughDocumentsException(string message) : base(message) { }

        /// <summary>
        /// Creates a new <see cref="NotEnoughDocumentsException"/> instance with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="inner">Specifies the inner exception</param>
        public NotEnoughDocumentsException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Creates a new <see cref="NotEnoughDocumentsException"/> instance with a specified error message.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected NotEnoughDocumentsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
