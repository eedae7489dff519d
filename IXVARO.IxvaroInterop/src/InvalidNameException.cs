using System;
using System.Runtime.Serialization;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// The exception that is thrown when an invalid name was supplied for a queriable object.
    /// </summary>
    [Serializable]
    public sealed class InvalidNameException : IxvaroException 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidNameException"/> class with a specified error
        /// message and a reference to the inner exception that is the cause.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of this exception.  May be <c>null</c>.
        /// </param>
        public InvalidNameException(string message, Exception innerException = null)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidNameException"/> class with serialized
        /// data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        private InvalidNameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
