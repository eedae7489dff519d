namespace Relativity.Logging
{
    /// <summary>
    /// Provides a static log logger for Relativity.Logging
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Logger is never null until someone assigns it, but the setter accepts null.
        /// </summary>
        static Log() {
		    Logger = new NullLogger();
        }

        /// <summary>
        /// Singleton instance of an object that implements ILog interface. Defaults to NullLogger.
        /// </summary>
		public static ILog Logger { get; set; }
    }
}
