/*
 * Contract that reads the activation ids contained in one license string.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal interface ILicenseCodeActivationIdReader
    {
        IEnumerable<string> ReadActivationIds(string licenseString);

    }
}
