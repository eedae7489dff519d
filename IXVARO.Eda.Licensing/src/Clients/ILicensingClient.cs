/*
 * Extends the modern client contract with the LicenseMode the client runs in.
 */
namespace IXVARO.Eda.Licensing.Clients
{
    internal interface ILicensingClient : IModernLicensingClient
    {
        LicenseMode Mode { get; }
    }
}
