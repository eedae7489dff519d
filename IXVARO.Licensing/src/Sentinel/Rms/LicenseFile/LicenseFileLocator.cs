/*
 * Finds the license file by asking the RMS client for the path it uses for the given server, and
 * passes that path on unchanged.
 */
namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal class LicenseFileLocator : ILicenseStorageLocatorService
    {
        private readonly IRmsClient RmsClient;

        public LicenseFileLocator(IRmsClient rmsClient)
        {
            RmsClient = rmsClient;
        }

        public string GetActualLicenseFile(string licenseServer)
        {
            return RmsClient.GetLicenseFilePath(licenseServer);
        }
    }
}
