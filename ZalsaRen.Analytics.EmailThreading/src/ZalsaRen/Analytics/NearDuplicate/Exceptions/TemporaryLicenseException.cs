/*
 * Serializable LicenseException subtype with the four usual exception constructors, each passing
 * its arguments unchanged to the base class. The protected one restores an instance during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ZalsaRen.Analytics.NearDuplicate.Exceptions
{
    [Serializable()]
    public class TemporaryLicenseException : LicenseException
    {
        public TemporaryLicenseException() { }
        public TemporaryLicenseException(string message) : base(message) { }
        public TemporaryLicenseException(string message, System.Exception inner) : base (message, inner) { }
        protected TemporaryLicenseException( System.Runtime.Serialization.SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
