/*
 * Event data for a lost connection; the parameterless constructor wraps the library's
 * connection-lost message in a plain Exception, so that form always supplies one.
 */
using System;
using IXVARO.Licensing.Common.Strings;

namespace IXVARO.Licensing.Core.Managers
{
    public class ConnectionLostEventArgs : EventArgs
    {
        public ConnectionLostEventArgs()
            : this(new Exception(Exceptions.ConnectionLostException))
        {}

        public ConnectionLostEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; set; }
    }
}
