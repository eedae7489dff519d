namespace Ixvaro.EdaIntegration.Exceptions
{
    /// <summary>
    /// Represents the enumerated value that specifies the nature of an Exception
    /// </summary>
    public enum UnifiedExceptionType
    {
        /// <summary>
        /// Recoverable Processing Exception
        /// </summary>
        Processing,
        /// <summary>
        /// Processing Exception that should terminate processing
        /// </summary>
        ProcessingCritical,
        /// <summary>
        /// Recoverable data Population exception
        /// </summary>
        DataPopulation,
        /// <summary>
        /// Critical data Population exception
        /// </summary>
        DataPopulationCritical,
        /// <summary>
        /// Critical unspecified exception
        /// </summary>
        Critical,
        /// <summary>
        /// Exception type is unspecified
        /// </summary>
        None,
        AnalysisHardFail,
        AnalysisSoftFail
    }
}
