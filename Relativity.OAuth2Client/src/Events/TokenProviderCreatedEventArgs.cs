/*
 * Event arguments naming the provider a factory just created, plus a message built from its
 * service and environment; UtcTimeStamp is taken at construction, so it records when the event was
 * raised.
 */
using System;
using Relativity.OAuth2Client.Interfaces;
using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.Events
{
    public class TokenProviderCreatedEventArgs : EventArgs, ITokenProviderCreatedEventArgs
    {
        public TokenProviderCreatedEventArgs(string message, ITokenProvider createdProvider)
        {
            this.CreatedProvider = createdProvider;
            this.Message = message;
            this.UtcTimeStamp = DateTime.UtcNow;
        }

        public ITokenProvider CreatedProvider { get; private set; }

        public string Message { get; private set; }

        public DateTime UtcTimeStamp { get; private set; }
    }
}
