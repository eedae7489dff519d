/*
 * An OAuth2ClientException that carries an integer code in HResultStatusCode, set from the
 * httpStatusCode argument in each of the three constructors.
 */
using System;

namespace Relativity.OAuth2Client.Exceptions
{
    public class IdentityProviderHResultConnectionException : OAuth2ClientException
    {
        /// <summary>
        /// Chains to the parameterless base, so Message is the default text that Exception
        /// supplies.
        /// </summary>
        public IdentityProviderHResultConnectionException(int httpStatusCode)
        {
            this.HResultStatusCode = httpStatusCode;
        }

        public IdentityProviderHResultConnectionException(string message, int httpStatusCode)
            : base(message)
        {
            this.HResultStatusCode = httpStatusCode;
        }

        public IdentityProviderHResultConnectionException(
            string message,
            Exception innerException,
            int httpStatusCode)
            : base(message, innerException)
        {
            this.HResultStatusCode = httpStatusCode;
        }
        
        public int HResultStatusCode { get; private set; }
    }
}
