using System;

namespace Production.Imaging.Helpers
{
    /// <summary>
    /// Exception from Production.Imaging
    /// </summary>
    public class ProductionImagingException : Exception
    {
        /// <inheritdoc />
        public ProductionImagingException(string message) : base(message)
        {
        }
        /// <inheritdoc />
        public ProductionImagingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
