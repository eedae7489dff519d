/*
 * Contract that connects to a license server named by string, returning nothing.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Connection
{
    internal interface ILicenseServerConnect
    {
        void Connect(string licenseServer);
    }
}
