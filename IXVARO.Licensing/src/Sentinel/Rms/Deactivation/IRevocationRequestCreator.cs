using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Licensing.Sentinel.Rms.Deactivation
{
    /// <summary>
    /// One activation id can produce several requests when the size limit splits features.
    /// </summary>
    internal interface IRevocationRequestCreator
    {
        /*Create Formatted Json Strings for revocation requests from license strings*/
        IEnumerable<RevocationRequest> CreateRevocationRequests(string licenseServer, string licenseKey, IEnumerable<string> activationIds);
    }
}
