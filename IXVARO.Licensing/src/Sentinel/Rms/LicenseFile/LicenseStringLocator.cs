/*
 * Finds the raw license strings in the active license file that belong to one activation ID. It
 * resolves the file path for the server, decodes every entry in that file and keeps those whose
 * Aid matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal class LicenseStringLocator : ILicenseStringLocator
    {
        private readonly ILicenseFileReader LicenseFileReader;
        private readonly ILicenseStorageLocatorService LicenseStorageLocatorService;

        public LicenseStringLocator(ILicenseFileReader licenseFileReader, ILicenseStorageLocatorService licenseStorageLocatorService)
        {
            LicenseFileReader = licenseFileReader;
            LicenseStorageLocatorService = licenseStorageLocatorService;
        }

        public IEnumerable<string> GetLicenseStringsForActivationId(string licenseServer, string activationId)
        {
            var licenseFilePath = LicenseStorageLocatorService.GetActualLicenseFile(licenseServer);

            // The match uses case-sensitive Equals on Aid. The file text is read now, but the
            // filter and the projection below run only when the caller enumerates.
            var licenseInformationList = LicenseFileReader.GetAllLicenseStringInformation(licenseFilePath).Where(ls => ls.Aid.Equals(activationId));
            var licenseStrings = licenseInformationList.Select(ls => ls.LicString);
            return licenseStrings;
        }
    }
}
