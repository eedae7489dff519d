using System;
using Runtime = System.Runtime.Serialization;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// The exception that is thrown when an attempt was made to connect to a <see cref="IxvaroCase"/> instance
    /// that is not supported.  Refer to the inner exception, if any, to find out what caused this condition.
    /// </summary>
    [Serializable]
    public sealed class CaseNotSupportedException : IxvaroException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CaseNotSupportedException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.  May be <c>null</c>.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of this exception.  May be <c>null</c>.
        /// </param>
        public CaseNotSupportedException(string message = null, Exception innerException = null)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CaseNotSupportedException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        private CaseNotSupportedException(Runtime.SerializationInfo info, Runtime.StreamingContext context)
            : base(info, context)
        { }
    }
}
