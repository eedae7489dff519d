using IXVARO.Licensing.Core;
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms.Client
{
    /// <summary>
    /// Client usage read from the RMS server.
    /// </summary>
    internal interface IRmsClientInformation
    {
        IEnumerable<ClientInfo> GetAllClientInfo(string licenseServer);

        bool HasOneOrMoreClients();

        bool HasOneOrMoreUndockFeature(string licenseServer);

        void ResetLastUpdate();
    }
}
