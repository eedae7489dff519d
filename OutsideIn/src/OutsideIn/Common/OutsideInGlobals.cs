using System;
using System.Diagnostics;
using Relativity.Logging;

namespace OutsideIn.Common
{
    /// <summary>
    /// Process-wide settings of the .NET wrapper: the logger every class writes to.
    /// Until SetLogger is called, logging goes to the standard Trace facility.
    /// </summary>
    public static class OutsideInGlobals
    {
        /// <summary>
        /// Set when the type loads, so Logger is never null unless SetLogger(null) is called.
        /// </summary>
        public static ILog Logger { get; private set; } = new TraceLogger();

        /// <summary>
        /// Null is accepted. The callers shown use Logger?., so a null logger silences them instead
        /// of throwing.
        /// </summary>
        public static void SetLogger(ILog logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Writes each entry to System.Diagnostics.Trace.
        /// </summary>
        private sealed class TraceLogger : ILog
        {
            private void Write(string level, Exception exception, string messageTemplate, object[] propertyValues)
            {
                // The template is not rendered: placeholders stay in place and the values are
                // appended after it. LogVerbose("Age {@Age}", 3) writes "Verbose: Age {@Age} 3".
                string values = (propertyValues == null || propertyValues.Length == 0) ? "" : " " + string.Join(", ", propertyValues);
                Trace.WriteLine(level + ": " + messageTemplate + values + (exception == null ? "" : " " + exception));
            }

            public void LogVerbose(string messageTemplate, params object[] propertyValues) { Write("Verbose", null, messageTemplate, propertyValues); }
            public void LogVerbose(Exception exception, string messageTemplate, params object[] propertyValues) { Write("Verbose", exception, messageTemplate, propertyValues); }
            public void LogDebug(string messageTemplate, params object[] propertyValues) { Write("Debug", null, messageTemplate, propertyValues); }
            public void LogDebug(Exception exception, string messageTemplate, params object[] propertyValues) { Write("Debug", exception, messageTemplate, propertyValues); }
            public void LogInformation(string messageTemplate, params object[] propertyValues) { Write("Information", null, messageTemplate, propertyValues); }
            public void LogInformation(Exception exception, string messageTemplate, params object[] propertyValues) { Write("Information", exception, messageTemplate, propertyValues); }
            public void LogWarning(string messageTemplate, params object[] propertyValues) { Write("Warning", null, messageTemplate, propertyValues); }
            public void LogWarning(Exception exception, string messageTemplate, params object[] propertyValues) { Write("Warning", exception, messageTemplate, propertyValues); }
            public void LogError(string messageTemplate, params object[] propertyValues) { Write("Error", null, messageTemplate, propertyValues); }
            public void LogError(Exception exception, string messageTemplate, params object[] propertyValues) { Write("Error", exception, messageTemplate, propertyValues); }
            public void LogFatal(string messageTemplate, params object[] propertyValues) { Write("Fatal", null, messageTemplate, propertyValues); }
            public void LogFatal(Exception exception, string messageTemplate, params object[] propertyValues) { Write("Fatal", exception, messageTemplate, propertyValues); }
            /// <summary>
            /// Context is not kept. Every ForContext returns this same logger, so properties added
            /// through it are dropped.
            /// </summary>
            public ILog ForContext<T>() { return this; }
            public ILog ForContext(Type forContext) { return this; }
            public ILog ForContext(string propertyName, object value, bool destructureObjects = false) { return this; }
            /// <summary>
            /// A do-nothing disposable lets callers wrap this in a using block.
            /// </summary>
            public IDisposable LogContextPushProperty(string propertyName, object obj) { return new Nothing(); }
            /// <summary>
            /// Every level is written; there is no filtering by level.
            /// </summary>
            public bool IsEnabled { get { return true; } }
            public string Application { get { return "OutsideIn"; } }
            public string SubSystem { get { return "OILink"; } }
            public string System { get { return "OutsideIn"; } }

            private sealed class Nothing : IDisposable { public void Dispose() { } }
        }
    }
}
