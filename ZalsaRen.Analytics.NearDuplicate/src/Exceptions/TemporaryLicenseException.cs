/*
 * A LicenseException subtype with the same four constructors, so a handler for LicenseException
 * also catches it, while callers can still single this case out by type.
 */
using System;
using System.Runtime.Serialization;

namespace ZalsaRen.Analytics.NearDuplicate.Exceptions
{
    [Serializable]
    public class TemporaryLicenseException : LicenseException
    {
        public TemporaryLicenseException()
        {
        }

        public TemporaryLicenseException(string message)
            : base(message)
        {
        }

        public TemporaryLicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected TemporaryLicenseException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
