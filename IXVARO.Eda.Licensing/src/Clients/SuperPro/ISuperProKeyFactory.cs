namespace IXVARO.Eda.Licensing.Clients.SuperPro
{
    /// <summary>
    /// Retrieves a licensing key from the SuperPro licensing device
    /// </summary>
    internal interface ISuperProKeyFactory
    {
        /// <summary>
        /// Creates a licensing key based on the values in the SuperPro device
        /// </summary>
        /// <returns>SuperproKey containing all relevant license information.</returns>
        SuperproKey Create();
    }
}
