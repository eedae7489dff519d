/*
 * Factory that returns a new EmptyDirectoriesTransferContext for each correlation id and shares
 * its one time provider and logger across all the contexts it creates.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using System;

    using Relativity.TransferApi.Core.Interfaces.Transfers;
    using Relativity.TransferApi.Core.Interfaces.Utility;

    using Serilog;

    internal class TransferContextFactory : ITransferContextFactory
    {
        private readonly ITimeProvider _timeProvider;

        private readonly ILogger _logger;

        public TransferContextFactory(ITimeProvider timeProvider, ILogger logger)
        {
            this._timeProvider = timeProvider;
            this._logger = logger;
        }

        public ITransferContext Create(Guid correlationId)
        {
            return new EmptyDirectoriesTransferContext(correlationId, this._timeProvider, this._logger);
        }
    }
}
