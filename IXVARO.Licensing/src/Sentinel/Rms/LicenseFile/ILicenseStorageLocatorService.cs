/*
 * Contract that maps a license server name to a license file string.
 */
namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal interface ILicenseStorageLocatorService
    {
        string GetActualLicenseFile(string licenseServer);
    }
}
