namespace IXVARO.Licensing.Core
{
    /// <summary>
    /// Which EMS web service the activation calls go to.
    /// </summary>
    internal enum ConfigurationMode
    {
        Prod,
        Dev
    }
}
