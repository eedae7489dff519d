/*
 * A serializable exception type with the standard four constructors and no extra data, so callers
 * can catch it separately from other failures.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
    [Serializable]
    public class UnsupportedFileIdException : Exception
    {
        public UnsupportedFileIdException() { }
        public UnsupportedFileIdException(string message) : base(message) { }
        public UnsupportedFileIdException(string message, Exception inner) : base(message, inner) { }
        protected UnsupportedFileIdException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
