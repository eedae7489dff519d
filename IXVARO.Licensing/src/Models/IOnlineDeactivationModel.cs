/*
 * Contract that deactivates a license key on a server for a given set of activation ids.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Models
{
    internal interface IOnlineDeactivationModel
    {
        void DeactivateLicenseKey(string licenseServer, string licenseKey, IEnumerable<string> activationIds);
    }
}
