/*
 * Works out the final file and byte totals of a transfer by comparing transfer counts with
 * enumeration counts. It delegates the choice to two injected strategies, one for files and one
 * for bytes, and passes each of them the property name and the transfer state.
 */
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Azure.Transfers
{
    internal class DataMovementResultVerificationStrategyManager : IResultVerificationStrategyManager
    {
        private readonly IResultVerificationStrategy _totalFilesResultVerificationStrategy;
        private readonly IResultVerificationStrategy _totalBytesResultVerificationStrategy;

        public DataMovementResultVerificationStrategyManager(IResultVerificationStrategy totalFilesResultVerificationStrategy,
            IResultVerificationStrategy totalBytesResultVerificationStrategy)
        {
            _totalFilesResultVerificationStrategy = totalFilesResultVerificationStrategy;
            _totalBytesResultVerificationStrategy = totalBytesResultVerificationStrategy;
        }

        public long ChooseFilesValue(RawTransferResult transferResult, EnumerationResult enumerationResult)
        {
            // A file counts as handled whether it was transferred, failed or skipped: 8
            // transferred plus 1 failed plus 1 skipped gives 10, and that is compared with the
            // enumeration's requested total.
            long fromTransfer = transferResult.TotalFilesTransferred + transferResult.TotalFilesFailed + transferResult.TotalFilesSkipped;
            // The enumeration value is null when no enumeration result was given, and the strategy
            // must handle that case.
            var fromEnumeration = enumerationResult?.TotalFilesRequested;
            return _totalFilesResultVerificationStrategy.ChooseValue(fromEnumeration, fromTransfer, nameof(EnumerationResult.TotalFilesRequested), transferResult.State);
        }

        public long ChooseBytesValue(RawTransferResult transferResult, EnumerationResult enumerationResult)
        {
            var fromTransfer = transferResult.TotalBytesTransferred;
            var fromEnumeration = enumerationResult?.TotalBytesRequested;
            return _totalBytesResultVerificationStrategy.ChooseValue(fromEnumeration, fromTransfer, nameof(EnumerationResult.TotalBytesRequested), transferResult.State);
        }
    }
}
