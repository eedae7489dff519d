namespace IXVARO.Eda.Licensing.Clients.TemporaryLicensing
{
    /// <summary>
    /// The licensing client for a temporary serial.
    /// </summary>
    internal interface ITemporaryLicensingClient : IModernLicensingClient
    {
    }
}
