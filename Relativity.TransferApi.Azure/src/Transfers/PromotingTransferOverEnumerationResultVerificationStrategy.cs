/*
 * Returns the transfer count as the final value in every case. It logs a warning when that count
 * disagrees with the enumeration count, except for cancelled transfers.
 */
using Serilog;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.TransferStates;

namespace Relativity.TransferApi.Azure.Transfers
{
    internal class PromotingTransferOverEnumerationResultVerificationStrategy : IResultVerificationStrategy
    {
        private readonly ILogger _logger;

        public PromotingTransferOverEnumerationResultVerificationStrategy(ILogger logger)
        {
            _logger = logger;
        }

        public long ChooseValue(long? fromEnumeration, long fromTransfer, string valueName, ITransferState transferState)
        {
            // Mismatches after cancellation are expected, so no warning is logged for them.
            if (transferState as TransferCancelled == null && AreResultsDifferent(fromEnumeration, fromTransfer))
            {
                _logger
                    .ForContext(LoggerProperty.ResultFromEnumeration, fromEnumeration)
                    .ForContext(LoggerProperty.ResultFromTransfer, fromTransfer)
					.Warning($"{valueName} differs. Value from transfer will be used.");
            }

            return fromTransfer;
        }

        private static bool AreResultsDifferent(long? fromEnumeration, long fromTransfer)
        {
            // A missing enumeration value counts as a difference: null against 5 logs a warning,
            // but 5 against 5 does not.
            return !fromEnumeration.HasValue || (fromEnumeration.Value != fromTransfer);
        }
    }
}
