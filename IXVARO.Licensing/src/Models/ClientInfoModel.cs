/*
 * Thin model over the RMS client information service: every method forwards its arguments and
 * returns the service's result unchanged, so any caching or refresh behaviour lives in that
 * service.
 */
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Sentinel.Rms.Client;
using System.Collections.Generic;

namespace IXVARO.Licensing.Models
{
    internal class ClientInfoModel : IClientInfoModel
    {
        private readonly IRmsClientInformation ClientInfoService;

        public ClientInfoModel(IRmsClientInformation clientInfoService)
        {
            ClientInfoService = clientInfoService;
        }

        public IEnumerable<ClientInfo> GetAllClientInfo(string licenseServer)
        {
            return ClientInfoService.GetAllClientInfo(licenseServer);
        }

        /// <summary>
        /// Takes no server name, so the answer depends only on whatever state the service already
        /// holds.
        /// </summary>
        public bool HasOneOrMoreClients()
        {
            return ClientInfoService.HasOneOrMoreClients();
        }

        public bool HasOneOrMoreUndockFeature(string licenseServer)
        {
            return ClientInfoService.HasOneOrMoreUndockFeature(licenseServer);
        }

        public void ResetLastUpdate()
        {
            ClientInfoService.ResetLastUpdate();
        }
    }
}
