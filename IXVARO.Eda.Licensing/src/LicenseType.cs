namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// type of license
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// The license is a subscription.
        /// </summary>
        Subscription,

        /// <summary>
        /// The license is perpetual.
        /// </summary>
        Perpetual,

        /// <summary>
        /// The license is a trial.
        /// </summary>
        Trial
    }
}
