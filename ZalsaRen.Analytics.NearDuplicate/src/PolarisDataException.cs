/*
 * Exception for data errors with the usual message and inner-exception constructors; the private
 * serialization constructor lets this sealed [Serializable] type be rebuilt when it is
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace ZalsaRen.Analytics.NearDuplicate
{
    [Serializable]
    public sealed class PolarisDataException : Exception
    {
        public PolarisDataException()
        {
        }
        public PolarisDataException(string message) : base(message)
        {
        }
        public PolarisDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
        private PolarisDataException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
