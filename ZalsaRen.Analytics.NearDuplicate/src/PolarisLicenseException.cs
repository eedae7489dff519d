using System;
using System.Runtime.Serialization;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// A Polaris license exception occurs when an operation cannot be performed due to invalid license.
    /// </summary>
    [Serializable]
    public sealed class PolarisLicenseException : Exception
    {
        /// <summary>
        /// Thrown when the current license forbids an operation, for example CreateIngester on an
        /// expired license; serializable like PolarisDataException.
        /// </summary>
        public PolarisLicenseException() { }
        public PolarisLicenseException(string message) : base(message) { }
        public PolarisLicenseException(string message, Exception innerException) : base(message, innerException) { }
        private PolarisLicenseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
