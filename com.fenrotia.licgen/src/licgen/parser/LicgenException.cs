using System;

namespace com.fenrotia.licgen.parser
{
    /// <summary>
    /// Exception thrown by Sentinel License Generator & Parser operations.
    /// </summary>
    public class LicgenException : Exception
    {
        /// <summary>
        /// Kept separately from Exception.Message, which these constructors do not set, so
        /// getMessage returns this text while Message keeps the base default.
        /// </summary>
        private int statusCode;
        private string errorMessage;

        /// <summary>
        /// Initializes a new instance of LicgenException with the specified status code and error message.
        /// </summary>
        /// <param name="statusCode">The status code returned by the Sentinel SDK</param>
        /// <param name="errorMessage">The error message describing the exception</param>
        public LicgenException(int statusCode, string errorMessage)
        {
            this.statusCode = statusCode;
            this.errorMessage = errorMessage;
        }

        /// <summary>
        /// Initializes a new instance of LicgenException with default values.
        /// </summary>
        public LicgenException()
        {
            // Zero is the success code, so a default-built exception carries no failure status.
            this.statusCode = 0;
            this.errorMessage = "";
        }

        /// <summary>
        /// Gets the status code associated with this exception.
        /// </summary>
        /// <returns>The status code</returns>
        public int getStatusCode()
        {
            return statusCode;
        }

        /// <summary>
        /// Gets the error message describing this exception.
        /// </summary>
        /// <returns>The error message</returns>
        public string getMessage()
        {
            return errorMessage;
        }
    }
}
