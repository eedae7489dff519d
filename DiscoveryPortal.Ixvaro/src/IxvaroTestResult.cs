using System;

namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Provides a test result object that provides information about a IXVARO test.
    /// </summary>
    [System.Serializable]
    public class IxvaroTestResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IxvaroTestResult"/> class.
        /// </summary>
        /// <param name="isValidConfiguration">if set to <c>true</c> [is valid configuration].</param>
        /// <param name="exception">The exception.</param>
        public IxvaroTestResult(bool isValidConfiguration, Exception exception)
        {
            // Any combination is accepted here; Valid and Invalid are the factories that pair the
            // flag with its exception.
            IsValidConfiguration = isValidConfiguration;
            Exception = exception;
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is valid configuration.
        /// </summary>
        /// <value><c>true</c> if this instance is valid configuration; otherwise, <c>false</c>.</value>
        public bool IsValidConfiguration { get; }

        /// <summary>
        /// Returns an invalid state and the exception associated with the issue.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns><see cref="IxvaroTestResult"/>, a simple state object to confirm validity.</returns>
        public static IxvaroTestResult Invalid(Exception exception) => new(false, IxvaroException.Create(exception));

        /// <summary>
        /// Gets a valid state that the IXVARO configuration is valid.
        /// </summary>
        /// <value>
        /// The valid.
        /// </value>
        public static IxvaroTestResult Valid { get; } = new(true, null);
    }
}
