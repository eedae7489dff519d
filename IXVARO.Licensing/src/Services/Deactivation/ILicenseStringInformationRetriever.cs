/*
 * Contract that turns the text contents of license files into license string information records.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Services.Deactivation
{
    internal interface ILicenseStringInformationRetriever
    {
        IEnumerable<LicenseStringInformation> RetrieveLicenseStringInformation(IEnumerable<string> licenseFileContents);
    }
}
