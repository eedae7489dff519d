/*
 * Exception type for imaging-contract errors, with a message-only constructor and one that wraps
 * an inner exception as the underlying cause.
 */
using System;

namespace NearNativeImagingContract
{
    public class NearNativeImagingException : Exception
    {
        public NearNativeImagingException(string message) : base(message)
        {
        }

        public NearNativeImagingException(string message, Exception innerException) : base(message,
                                                                                           innerException)
        {
        }
    }
}
