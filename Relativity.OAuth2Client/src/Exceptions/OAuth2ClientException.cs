/*
 * Base of CredentialsException, IdentityProviderConnectionException,
 * IdentityProviderHResultConnectionException and LoginCanceledException, so catching it covers all
 * four; TokenProvider also throws it directly.
 */
using System;

namespace Relativity.OAuth2Client.Exceptions
{
    public class OAuth2ClientException : Exception
    {
        public OAuth2ClientException()
        {
        }

        public OAuth2ClientException(string message) : base(message)
        {
        }

        public OAuth2ClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
