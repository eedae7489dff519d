/*
 * Exception type the API wrappers throw, mostly wrapping the underlying failure as the inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace VELMELIA.RelativityApi.Common
{
    public class RelativityApiException : Exception
    {
        public RelativityApiException()
        {
        }

        public RelativityApiException(string message)
            : base(message)
        {
        }

        public RelativityApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, so the exception can be rebuilt from serialized data.
        /// </summary>
        protected RelativityApiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
