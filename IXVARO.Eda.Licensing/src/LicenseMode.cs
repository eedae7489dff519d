namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// An enumeration defining valid licensing modes.
    /// </summary>
    public enum LicenseMode
    {
        /// <summary>
        /// Licensing unavailable.
        /// </summary>
        None,

        /// <summary>
        /// Licensing mode is hard.
        /// </summary>
        Hard,

        /// <summary>
        /// Licensing mode is soft.
        /// </summary>
        Soft
    }
}
