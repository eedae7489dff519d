namespace IXVARO.Eda.Licensing.Clients.LitLicensing
{
    /// <summary>
    /// The software licensing client, backed by the license server.
    /// </summary>
    internal interface ILitLicensingClient : IModernLicensingClient
    {
    }
}
