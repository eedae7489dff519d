namespace IXVARO.Dps
{
    /// <summary>
    /// Provides the possible states of a DpsDocument subprocess
    /// </summary>
    public enum SubProcessStates
    {
        /// <summary>
        /// Indicates that this subprocess hasn't been processed
        /// </summary>
        Unprocessed = 0,

        /// <summary>
        /// Indicates that the last time this document was processed, the subprocess finished as expected
        /// </summary>
        Success = 1,

        /// <summary>
        /// Indicates that the last time this document was processed, the subprocess failed, the document needs to reprocessed
        /// </summary>
        Failure = 2
    }
}
