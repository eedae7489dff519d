namespace Production.Imaging.Common.Results
{
    /// <summary>
    /// Result codes; Success is the default value 0, so an unset status reads as success.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Operation ended successfully
        /// </summary>
        Success,
        /// <summary>
        /// Operation failed Exception is assigned
        /// </summary>
        Exception,
        /// <summary>
        /// Operation terminated from outer source.
        /// </summary>
        Cancelled,
        /// <summary>
        /// A serious error ocurred. Please contact technical support
        /// </summary>
        UnknownError,
        /// <summary>
        /// The source is encrypted and none of the given passwords opened it.
        /// </summary>
        MissingEncryptionPassword
    }
}
