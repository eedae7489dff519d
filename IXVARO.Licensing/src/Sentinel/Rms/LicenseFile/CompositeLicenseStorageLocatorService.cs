/*
 * Chains several license storage locators and returns the first non-blank path, trying them in the
 * order given to the constructor.
 */
using System.Linq;

namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal class CompositeLicenseStorageLocatorService : ILicenseStorageLocatorService
    {
        private readonly ILicenseStorageLocatorService[] StorageLocatorServices;

        public CompositeLicenseStorageLocatorService(params ILicenseStorageLocatorService[] storageLocatorServices)
        {
            StorageLocatorServices = storageLocatorServices;
        }

        public string GetActualLicenseFile(string licenseServer)
        {
            // Select is lazy, so a later locator is asked only when the earlier ones return null,
            // empty or whitespace. If none succeeds, or the array is empty, the result is null.
            return StorageLocatorServices.Select(s => s.GetActualLicenseFile(licenseServer))
                .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        }
    }
}
