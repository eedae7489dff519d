/*
 * Arguments for TokenRequested, raised just before an expired token is refreshed; they hold a
 * message and the UTC construction time.
 */
using System;
using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.Events
{
    public class TokenRequestEventArgs : EventArgs, ITokenRequestEventArgs
    {
        public TokenRequestEventArgs(string message)
        {
            this.Message = message;
            this.UtcTimeStamp = DateTime.UtcNow;
        }

        public string Message { get; private set; }
        public DateTime UtcTimeStamp { get; private set; }
    }
}
