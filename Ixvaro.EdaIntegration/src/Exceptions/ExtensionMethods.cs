/*
 * Joins an exception's message with the messages of all nested inner exceptions, outermost first,
 * using CRLF between them.
 */
using System;

namespace Ixvaro.EdaIntegration.Exceptions
{
    public static class ExtensionMethods

    {

        public static string AllExceptionMessages(this Exception exp)
        {
            if (exp.InnerException != null)
                return (exp.Message + "\r\n" + exp.InnerException.AllExceptionMessages());
            else
                return exp.Message;
        }
    }
}
