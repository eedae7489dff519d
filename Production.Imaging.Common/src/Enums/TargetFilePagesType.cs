namespace Production.Imaging.Common.Enums
{
    /// <summary>
    /// Defined the target file pages type
    /// </summary>
    public enum TargetFilePagesType
    {
        /// <summary>
        /// AllPages writes one file per source; SinglePage writes one file per page.
        /// </summary>
        AllPages,
        SinglePage
    }
}
