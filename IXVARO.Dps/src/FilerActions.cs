namespace IXVARO.Dps
{
    /// <summary>
    /// Actions that the Filer can take.
    /// </summary>
    public enum FilerActions
    {
        /// <summary>
        /// Only None exists, so no action is ever requested.
        /// </summary>
        None = 0
    }
}
