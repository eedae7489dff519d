using IXVARO.Licensing.Core;
using System.Collections.Generic;

namespace IXVARO.Licensing.Models
{
    /// <summary>
    /// Clients holding licenses on the server.
    /// </summary>
    internal interface IClientInfoModel
    {
        IEnumerable<ClientInfo> GetAllClientInfo(string licenseServer);

        bool HasOneOrMoreClients();

        bool HasOneOrMoreUndockFeature(string licenseServer);

        void ResetLastUpdate();
    }
}
