/*
 * Thrown by TokenProvider when a token request fails with an HTTP status other than OK, 400, 401
 * or 403, and keeps that status for callers to inspect.
 */
using System;
using System.Net;

namespace Relativity.OAuth2Client.Exceptions
{
    public class IdentityProviderConnectionException : OAuth2ClientException
    {
        /// <summary>
        /// The message is built from the enum name, so a 404 gives "Status Code: NotFound".
        /// </summary>
        public IdentityProviderConnectionException(HttpStatusCode httpStatusCode)
            : base($"Status Code: {httpStatusCode}")
        {
            this.HttpStatusCode = httpStatusCode;
        }

        public IdentityProviderConnectionException(string message, HttpStatusCode httpStatusCode)
            : base(message)
        {
            this.HttpStatusCode = httpStatusCode;
        }

        public IdentityProviderConnectionException(
            string message,
            Exception innerException,
            HttpStatusCode httpStatusCode)
            : base(message, innerException)
        {
            this.HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; private set; }
    }
}
