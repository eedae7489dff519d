/*
 * Builds a new EmptyDirectoriesTransferContext for each correlation id and passes every context
 * the time provider and logger given to this factory. Each Create call returns a separate context
 * with its own counters and progress stream.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using System;

    using Relativity.TransferApi.Core.Interfaces.Transfers;
    using Relativity.TransferApi.Core.Interfaces.Utility;

    using Serilog;

    internal class EmptyDirectoriesTransferContextFactory : ITransferContextFactory
    {
        private readonly ITimeProvider _timeProvider;

        private readonly ILogger _logger;

        public EmptyDirectoriesTransferContextFactory(ITimeProvider timeProvider, ILogger logger)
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
