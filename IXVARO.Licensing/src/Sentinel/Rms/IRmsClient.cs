using IXVARO.Licensing.Core;
using IXVARO.Licensing.Sentinel.DataObjects.Info;
using IXVARO.Licensing.Sentinel.Rms.Licenses;
using IXVARO.Licensing.Services.Comment;
using IXVARO.Licensing.Services.Deactivation;
using IXVARO.Licensing.Services.Feature;

namespace IXVARO.Licensing.Sentinel.Rms
{
    /// <summary>
    /// Higher-level RMS operations used by deactivation and file lookup.
    /// </summary>
    internal interface IRmsClient
    {
        /* Generates the lit file for deactivation */
        string CreateProof(string licenseServer, PermissionTicket permissionTicket);

        /*Get the licence file path from the License Server*/
        string GetLicenseFilePath(string licenseServer);
    }
}
