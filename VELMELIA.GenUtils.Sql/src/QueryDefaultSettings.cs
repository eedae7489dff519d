namespace VELMELIA.GenUtils.Sql
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Handles the setting of the default settings related to queries.
    /// </summary>
    public sealed class QueryDefaultSettings
    {
        /// <summary>
        /// One shared instance; every setter writes process-wide static defaults on Query, so
        /// changes affect all later queries in every thread.
        /// </summary>
        internal static QueryDefaultSettings Singleton { get; } = new QueryDefaultSettings();

        /// <summary>
        /// Private so the only instance is the Singleton exposed through QueryStart.Defaults.
        /// </summary>
        private QueryDefaultSettings()
        {
            // Intentionally empty.
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Sets the default command timeout for all queries in seconds.
        /// </summary>
        /// <param name="defaultCommandTimeout">The default command timeout in seconds for all queries.</param>
        /// <returns>Reference to the <see cref="QueryDefaultSettings"/> instance.</returns>
        public QueryDefaultSettings SetDefaultCommandTimeout(int defaultCommandTimeout)
        {
            // No range check is made here, so zero or negative values pass straight into
            // Query.DefaultCommandTimeout.
            Query.DefaultCommandTimeout = defaultCommandTimeout;
            return this;
        }

        /// <summary>
        /// Sets the default retry error logger for all queries.
        /// </summary>
        /// <param name="retryErrorLogger">The default retry error logger for all queries.</param>
        /// <returns>Reference to the <see cref="QueryDefaultSettings"/> instance.</returns>
        public QueryDefaultSettings SetDefaultRetryErrorLogger(Action<string> retryErrorLogger)
        {
            // Replaces the previous logger for all queries; passing null is not rejected here.
            Query.DefaultRetryErrorLogger = retryErrorLogger;
            return this;
        }

        /// <summary>
        /// Sets the default retry evaluator for all queries.
        /// </summary>
        /// <param name="retryEvaluator">The default retry evaluator for all queries.</param>
        /// <returns>Reference to the <see cref="QueryDefaultSettings"/> instance.</returns>
        public QueryDefaultSettings SetDefaultRetryEvaluator(Func<int, Exception, bool> retryEvaluator)
        {
            // The int argument and the exception are handed to the evaluator, which returns
            // whether to retry.
            Query.DefaultRetryEvaluator = retryEvaluator;
            return this;
        }

        /// <summary>
        /// Sets the default retry wait time provider for all queries.
        /// </summary>
        /// <param name="retryWaitTimeProvider">The default retry wait time provider for all queries.</param>
        /// <returns>Reference to the <see cref="QueryDefaultSettings"/> instance.</returns>
        public QueryDefaultSettings SetDefaultRetryWaitTimeProvider(Func<int, Exception, int> retryWaitTimeProvider)
        {
            // The provider receives the same int and exception and returns a wait time; the unit
            // is set by Query, not here.
            Query.DefaultRetryWaitTimeProvider = retryWaitTimeProvider;
            return this;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
