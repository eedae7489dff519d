/*
 * Thrown when client credentials are null or empty, or when the token endpoint answers 400, 401 or
 * 403; the parameterless form uses a fixed message.
 */
using System;

namespace Relativity.OAuth2Client.Exceptions
{
    public class CredentialsException : OAuth2ClientException
    {
        public CredentialsException() : base("The credentials provided were invalid") { }

        public CredentialsException(string message) : base(message) { }

        public CredentialsException(string message, Exception innerException) : base(message, innerException) { }
    }
}
