/*
 * Pulls the distinct activation IDs out of text that holds one or more license codes. The code
 * locator splits the text into single codes, the retriever decodes each code into
 * LicenseStringInformation, and the Aid of each entry is collected.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.Licensing.Sentinel.Rms.Activations;
using IXVARO.Licensing.Sentinel.Rms.Licenses;
using IXVARO.Licensing.Services.Deactivation;

namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal class LicenseCodeActivationIdReader : ILicenseCodeActivationIdReader
    {
        private readonly ILicenseCodeLocator LicenseCodeLocator;
        private readonly ILicenseStringInformationRetriever LicenseStringInformationRetriever;

        public LicenseCodeActivationIdReader(
            ILicenseCodeLocator licenseCodeLocator,
            ILicenseStringInformationRetriever licenseStringInformationRetriever)
        {
            LicenseCodeLocator = licenseCodeLocator;
            LicenseStringInformationRetriever = licenseStringInformationRetriever;
        }

        public IEnumerable<string> ReadActivationIds(string licenseString)
        {
            var licenseStrings = LicenseCodeLocator.GetLicenseCodes(licenseString);
            var licenseStringInformationList = LicenseStringInformationRetriever.RetrieveLicenseStringInformation(licenseStrings);
            // Distinct uses default string equality, so IDs that differ only in case stay
            // separate. The whole query is deferred until the caller enumerates it.
            var activationIds = licenseStringInformationList.Select(l => l.Aid).Distinct();
            return activationIds;
        }
    }
}
