/*
 * Chooses between an enumeration count and a transfer count. It prefers the larger enumeration
 * count unless the transfer completed, and otherwise falls back to the promoting-transfer
 * strategy, which returns the transfer count.
 */
using Serilog;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.TransferStates;

namespace Relativity.TransferApi.Azure.Transfers
{
    internal class PromoteEnumerationWhenItsBiggerResultVerificationStrategy : IResultVerificationStrategy
    {
        private readonly ILogger _logger;
        private readonly PromotingTransferOverEnumerationResultVerificationStrategy _promotingTransferOverEnumerationResultVerificationStrategy;

        public PromoteEnumerationWhenItsBiggerResultVerificationStrategy(ILogger logger)
        {
            _logger = logger;

            _promotingTransferOverEnumerationResultVerificationStrategy = new PromotingTransferOverEnumerationResultVerificationStrategy(logger);
        }

        public long ChooseValue(long? fromEnumeration, long fromTransfer, string valueName, ITransferState transferState)
        {
            // For a failed or cancelled transfer, items that were never attempted are missing from
            // the transfer count, so the enumeration figure can be the truer total.
            bool fromEnumerationMayBeBigger = transferState as TransferCompleted == null;
            // A null enumeration value makes the lifted comparison false. Example: not completed,
            // enumeration 10 and transfer 7 returns 10; completed with the same numbers returns 7.
            if (fromEnumerationMayBeBigger && fromEnumeration > fromTransfer)
            {
                _logger
                    .ForContext(LoggerProperty.ResultFromEnumeration, fromEnumeration)
                    .ForContext(LoggerProperty.ResultFromTransfer, fromTransfer)
                    .ForContext(LoggerProperty.ResultStatus, transferState.Status)
                    .ForContext(LoggerProperty.ResultStatusCode, transferState.StatusCode)
                    .Warning($"{valueName} differs. Value from enumeration will be used.");

                // fromEnumeration cannot be null here
                return fromEnumeration.Value;
            }
            
            // The delegate returns fromTransfer and may log a mismatch warning.
            return _promotingTransferOverEnumerationResultVerificationStrategy
                .ChooseValue(fromEnumeration, fromTransfer, valueName, transferState);
        }
    }
}
