namespace Ixvaro.EdaIntegration.Exceptions
{
    using EdaIntegrationContract.Exceptions;

    /// <summary>
    /// Defines a filter for the retrieval of exception data
    /// </summary>
    /// <remarks>
    /// null filters mean they don't participate in the filter
    /// </remarks>
    public class UnifiedExceptionFilter
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public UnifiedExceptionFilter()
        {
        }

        /// <summary>
        /// Copy constructor; a null source gives an empty filter with UnifiedExceptionType None.
        /// </summary>
        public UnifiedExceptionFilter(UnifiedExceptionFilter copyFrom)
        {
            if (copyFrom?.ExceptionFilter != null)
            {
                // The inner filter is copied rather than shared, so later changes to the copy do
                // not affect the source's filter.
                ExceptionFilter = new ExceptionFilter(copyFrom.ExceptionFilter);
            }
            // Type falls back to None when copyFrom is null.
            UnifiedExceptionType = copyFrom?.UnifiedExceptionType ?? UnifiedExceptionType.None;
        }
        /// <summary>
        /// Gets or sets the AnalysisException filter.
        /// </summary>
        /// <value>
        /// The exception filter.
        /// </value>
        public IExceptionFilter ExceptionFilter { get; set; }

        /// <summary>
        /// Gets or sets the Unified exception type filter.
        /// </summary>
        /// <value>
        /// The type
        /// </value>
        public UnifiedExceptionType UnifiedExceptionType { get; set; }
    }
}
