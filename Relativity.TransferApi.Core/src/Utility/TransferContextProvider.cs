/*
 * Builds a TransferContext for a transfer. The root location is worked out from the transfer's
 * source, destination and direction, and is combined with its direction, object type and
 * configuration.
 */
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;

namespace Relativity.TransferApi.Core.Utility
{
    internal class TransferContextProvider : ITransferContextProvider
    {
        private readonly IRootLocationProvider _rootLocationProvider;

        public TransferContextProvider(IRootLocationProvider rootLocationProvider)
        {
            _rootLocationProvider = rootLocationProvider;
        }

        public TransferContext GetContext(ITransfer transfer)
        {
            // The root location is looked up again on every call and never cached, so calling this
            // twice on one transfer queries the provider twice.
            string location = _rootLocationProvider.GetRootLocation(transfer.Source, transfer.Destination, transfer.Direction);
            return new TransferContext(transfer.Direction, transfer.ObjectType, location, transfer.Configuration);
        }
    }
}
