/*
 * Builds a new TransferApiContext on each call from the assembly info provider and client name
 * fixed at construction, so each context reflects whatever the assembly provider reports at that
 * moment.
 */
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;

namespace Relativity.TransferApi.Core.Utility
{
    internal class TransferApiContextProvider : ITransferApiContextProvider
    {
        private readonly string _clientName;
        private readonly IAssemblyInfoProvider _assemblyInfoProvider;

        public TransferApiContextProvider(IAssemblyInfoProvider assemblyInfoProvider, string clientName)
        {
            _assemblyInfoProvider = assemblyInfoProvider;
            _clientName = clientName;
        }

        public TransferApiContext GetContext() => new TransferApiContext(_assemblyInfoProvider, _clientName);
    }
}
