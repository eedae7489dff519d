/*
 * Contract that checks whether a string names a valid license server.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Connection
{
    internal interface IServerValidator
    {
        bool IsValidLicenseServer(string licenseServer);
    }
}
