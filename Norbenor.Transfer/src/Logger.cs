using System.Diagnostics;

namespace Norbenor.Transfer
{
    /// <summary>
    /// Singleton object for logging
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// A non-public constructor used to enforce the singleton pattern
        /// </summary>
        private Logger()
        {
            // All messages go through one TraceSource named "FaspManager", so listeners and levels
            // for it are set in application configuration under that name.
            fmTraceSource = new System.Diagnostics.TraceSource("FaspManager");
        }

        /// <summary>
        /// The private instance of the Logger.
        /// </summary>
        private static Logger theInstance = new Logger();

        private TraceSource fmTraceSource;

        /// <summary>
        /// Logs the given message at the given level through the FaspManager trace source.
        /// </summary>
        /// <param name="eventType">Level at which to log</param>
        /// <param name="logMessage">Message to log.</param>
        internal static void Log(System.Diagnostics.TraceEventType eventType, string logMessage)
        {
            theInstance.fmTraceSource.TraceEvent(eventType, 0,
                                                 logMessage);
        }

        /// <summary>
        /// Returns the traceSource to support slog logging and other scenarios
        /// </summary>
        /// <returns></returns>
        internal static TraceSource getTraceSource()
        {
            // Returns the same TraceSource used by Log, so listeners added here also receive Log
            // output.
            return theInstance.fmTraceSource;
        }
    }
}
