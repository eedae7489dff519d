using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Searches
{
    /// <summary>
    /// Tags exceptions arising due to malformed search requests. The message for these exceptions are safe to send to the browser.
    /// </summary>
    [Serializable()]
    public class InvalidSearchRequestException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSearchRequestException"/> class.
        /// </summary>
        public InvalidSearchRequestException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSearchRequestException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidSearchRequestException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSearchRequestException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner exception</param>
        public InvalidSearchRequestException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSearchRequestException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination</param>
        protected InvalidSearchRequestException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
