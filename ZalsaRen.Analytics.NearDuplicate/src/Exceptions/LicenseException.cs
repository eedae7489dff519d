/*
 * Signals a licensing failure and offers the standard exception constructors, including the
 * protected one that runtime deserialization needs for a [Serializable] exception.
 */
using System;
using System.Runtime.Serialization;

namespace ZalsaRen.Analytics.NearDuplicate.Exceptions
{
    [Serializable]
    public class LicenseException : Exception
    {
        public LicenseException()
        {
        }

        public LicenseException(string message)
            : base(message)
        {
        }

        public LicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected LicenseException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
