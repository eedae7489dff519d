/*
 * Thrown when a server's version falls below the required one.
 */
using System;

namespace IXVARO.Analytics.Common.Database
{
    public class DatabaseVersionException : Exception
    {
        public DatabaseVersionException(string message)
            : base(message)
        {
        }
    }
}
