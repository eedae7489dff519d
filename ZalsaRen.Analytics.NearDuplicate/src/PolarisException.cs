using System;
using System.Linq;
using System.Net.Sockets;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// A Polaris exception occurrs when a condition has occurred from which the system cannot
    /// recover and that indicates problem with the program's execution.
    /// </summary>
    public class PolarisException : Exception
    {
        /// <summary>
        /// Raised for conditions the library cannot recover from, such as database communication
        /// errors wrapped in CountWorkUnitsForBatch.
        /// </summary>
        public PolarisException(string message) : base(message) { }
        public PolarisException(string message, Exception innerException) : base(message, innerException) { }
    }
}
