using System;
using System.Runtime.Serialization;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// The exception that is thrown while trying to query a <see cref="IxvaroCase"/> instance and an error
    /// occurred.  Refer to the inner exception to find out what happened.
    /// </summary>
    [Serializable]
    public sealed class IxvaroDatabaseException : IxvaroException 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroDatabaseException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of this exception.  May be <c>null</c>.
        /// </param>
        public IxvaroDatabaseException(string message, Exception innerException = null)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroDatabaseException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        private IxvaroDatabaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
