/*
 * Contract that redocks on a server with a unit count and lock mask, returning string-to-integer
 * results.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal interface IRmsReDockLicense
    {
        Dictionary<string, int> ReDock(string licenseServer, int unitsRequired, int lockMask);
    }
}
