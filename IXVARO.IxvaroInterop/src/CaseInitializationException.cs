using System;
using System.Runtime.Serialization;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// The exception that is thrown when there was an attempt to construct a <see cref="IxvaroCase"/> instance
    /// and an error occurred.  Refer to the inner exception to find out what happened.
    /// </summary>
    [Serializable]
    public sealed class CaseInitializationException : IxvaroException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CaseInitializationException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.  May be <c>null</c>.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of this exception.  May be <c>null</c>.
        /// </param>
        public CaseInitializationException(string message = null, Exception innerException = null)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CaseInitializationException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        private CaseInitializationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
