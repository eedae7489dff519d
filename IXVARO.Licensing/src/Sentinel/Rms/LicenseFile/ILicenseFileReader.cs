/*
 * Contract that reads a license file at a path and returns either its raw license codes or parsed
 * license string information.
 */
using IXVARO.Licensing.Services.Deactivation;
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal interface ILicenseFileReader
    {
        IEnumerable<string> GetAllLicenseCodes(string filePath);

        IEnumerable<LicenseStringInformation> GetAllLicenseStringInformation(string filePath);
    }
}
