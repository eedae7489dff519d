using System;
using System.Runtime.Serialization;


namespace Relativity.FilePaaS.PathValidator.Exceptions
{
    /// <summary>
    /// Indicates that a suggested path would exceed the maximum path length.
    /// </summary>
    [Serializable]
    public class SuggestedPathTooLongException : Exception
    {
        /// <inheritdoc />
        public SuggestedPathTooLongException() { }
        
        /// <inheritdoc />
        public SuggestedPathTooLongException(string message)
            : base(message) { }
        
        /// <inheritdoc />
        public SuggestedPathTooLongException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <inheritdoc />
        protected SuggestedPathTooLongException(
            SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
