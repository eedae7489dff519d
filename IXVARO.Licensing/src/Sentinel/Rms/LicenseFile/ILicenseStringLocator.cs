/*
 * Contract that finds the license strings on a server that belong to one activation id.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal interface ILicenseStringLocator
    {
        IEnumerable<string> GetLicenseStringsForActivationId(string licenseServer, string activationId);
    }
}
