/*
 * Carries a client error's message and exception to Error subscribers, stamped with the UTC time
 * of construction, which OAuth2ClientEvents.RaiseError does just before invoking handlers.
 */
using System;
using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.Events
{
    public class OAuth2ClientErrorArgs : EventArgs, IOAuth2ClientErrorArgs
    {
        public OAuth2ClientErrorArgs(
            string message,
            Exception exception)
        {
            this.Message = message;
            this.Exception = exception;
            this.UtcTimestamp = DateTime.UtcNow;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
        public DateTime UtcTimestamp { get; private set; }
    }
}
