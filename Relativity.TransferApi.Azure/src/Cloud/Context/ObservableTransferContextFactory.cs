/*
 * Creates ObservableTransferContext instances for directory or single-file transfers from one
 * shared set of dependencies. Both methods pass the same time provider, exception adapters, item
 * converter, token hash converter and logger. They differ only in which transfer context wrapper
 * factory the new context uses. Each call returns a new instance, so the progress subject, event
 * counters and current wrapper are not shared between transfers.
 */
namespace Relativity.TransferApi.Azure.Cloud.Context
{
    using Microsoft.Azure.Storage.DataMovement;
    using System.IO;
    using Interfaces.Cloud.Adapters;
    using Interfaces.Cloud.Context;
    using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
    using Relativity.TransferApi.Interfaces.Utility.Adapters;
    using Relativity.TransferApi.Core.Interfaces.Utility;
    using Serilog;

    internal class ObservableTransferContextFactory : IObservableTransferContextFactory
    {
        private readonly IAuthenticationTokenHashConverter _authenticationTokenHashConverter;
        private readonly ITransferContextWrapperFactory _directoryTransferContextWrapperFactory;
        private readonly ITransferContextWrapperFactory _fileTransferContextWrapperFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly IExceptionAdapter<IOException> _ioExceptionAdapter;
        private readonly IExceptionAdapter<TransferException> _transferExceptionAdapter;
        private readonly ITransferItemConverter _transferItemConverter;
        private readonly ILogger _logger;

        /// <summary>
        /// Both wrapper factories have the ITransferContextWrapperFactory type, so which one serves
        /// directories is decided purely by parameter position; swapping them at registration would
        /// give directory transfers a context without the exclusion callback.
        /// </summary>
        public ObservableTransferContextFactory(
            ITransferContextWrapperFactory directoryTransferContextWrapperFactory,
            ITransferContextWrapperFactory fileTransferContextWrapperFactory,
            IExceptionAdapter<IOException> ioExceptionAdapter,
            IExceptionAdapter<TransferException> transferExceptionAdapter,
            ITimeProvider timeProvider,
            ITransferItemConverter transferItemConverter,
            IAuthenticationTokenHashConverter authenticationTokenHashConverter,
            ILogger logger)
        {
            _directoryTransferContextWrapperFactory = directoryTransferContextWrapperFactory;
            _fileTransferContextWrapperFactory = fileTransferContextWrapperFactory;
            _ioExceptionAdapter = ioExceptionAdapter;
            _transferExceptionAdapter = transferExceptionAdapter;
            _timeProvider = timeProvider;
            _transferItemConverter = transferItemConverter;
            _authenticationTokenHashConverter = authenticationTokenHashConverter;
            _logger = logger;
        }

        /// <summary>
        /// Uses the directory wrapper factory, whose contexts also apply the exclusion policy.
        /// </summary>
        public IObservableTransferContext CreateForDirectoryTransfer()
        {
            return new ObservableTransferContext(_timeProvider, _directoryTransferContextWrapperFactory,
                _ioExceptionAdapter, _transferExceptionAdapter, _transferItemConverter, _authenticationTokenHashConverter, _logger);
        }

        /// <summary>
        /// Uses the single-file wrapper factory, whose contexts have no exclusion callback.
        /// </summary>
        public IObservableTransferContext CreateForFileTransfer()
        {
            return new ObservableTransferContext(_timeProvider, _fileTransferContextWrapperFactory,
                _ioExceptionAdapter, _transferExceptionAdapter, _transferItemConverter, _authenticationTokenHashConverter, _logger);
        }
    }
}
