using System;
using System.Runtime.Serialization;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// The exception that is thrown when an attempt was made to construct a <see cref="IxvaroCase"/> instance
    /// and an error occurred, probably due to not being able to actually connect to the database.
    /// Refer to the inner exception to find out what the error condition really was, if any.
    /// </summary>
    [Serializable]
    public sealed class CouldNotConnectException : IxvaroException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CouldNotConnectException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.  May be <c>null</c>.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of this exception.  May be <c>null</c>.
        /// </param>
        public CouldNotConnectException(string message = null, Exception innerException = null)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CouldNotConnectException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        private CouldNotConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

    }
}
