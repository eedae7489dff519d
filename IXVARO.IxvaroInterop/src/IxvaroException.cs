using System;
using System.Runtime.Serialization;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// All exceptions thrown by the <see cref="IXVARO.IxvaroInterop"/> library derive from this base class.
    /// </summary>
    [Serializable]
    public abstract class IxvaroException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroException"/> class.
        /// </summary>
        protected IxvaroException()
            : base()
        { }


        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroException"/> class with a specified error
        /// message.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.
        /// </param>
        protected IxvaroException(string message)
            : base(message)
        { }


        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroException"/> class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of this exception.  May be null.
        /// </param>
        protected IxvaroException(string message, Exception innerException)
            : base(message, innerException)
        { }


        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        protected IxvaroException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
