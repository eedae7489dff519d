/*
 * Arguments shared by TokenRetrieved and TokenRetrievalFailed, carrying the identity provider's
 * response (null when a failed refresh returned none), a message and the UTC time they were built.
 */
using System;
using Relativity.OAuth2Client.IdentityModel.Interfaces;
using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.Events
{
    public class TokenResponseEventArgs : EventArgs, ITokenResponseEventArgs
    {
        public TokenResponseEventArgs(ITokenResponse response, string message)
        {
            this.Response = response;
            this.Message = message;
            this.UtcTimeStamp = DateTime.UtcNow;
        }

        public ITokenResponse Response { get; private set; }
        public string Message { get; private set; }
        public DateTime UtcTimeStamp { get; private set; }
    }
}
