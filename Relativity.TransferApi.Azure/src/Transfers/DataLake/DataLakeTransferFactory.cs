/*
 * Builds the transfer objects for Azure Data Lake work. File uploads, file downloads and item
 * uploads each become one blob transfer. Directory uploads and downloads become a blob transfer
 * for the files, and unless the behavior is NoEmptyDirectories, that transfer is paired with a
 * separate Data Lake transfer for empty folders inside a composite. Every transfer built here gets
 * its own progress completion guard, cancellation handler and authentication issue handler, each
 * bound to the same context that transfer reports progress through. The injected managers,
 * adapters, logger and token guard repository are shared by every transfer this factory creates.
 */
using System;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Azure.Transfers.Blob;
using Relativity.TransferApi.Azure.Transfers.DataLake.Download;
using Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories;
using Relativity.TransferApi.Azure.Transfers.DataLake.Upload;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces;
using Serilog;
using ITransfer = Relativity.TransferApi.Core.Interfaces.Transfers.ITransfer;
using ITransferContext = Relativity.TransferApi.Core.Interfaces.Transfers.ITransferContext;
using ITransferContextFactory = Relativity.TransferApi.Core.Interfaces.Transfers.ITransferContextFactory;
using ITransferFactory = Relativity.TransferApi.Core.Interfaces.Transfers.ITransferFactory;
using ITransferProgressCompletionGuard = Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting.ITransferProgressCompletionGuard;
using ITransferProgressCounter = Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting.ITransferProgressCounter;
using IExceptionHandler = Relativity.TransferApi.Core.Interfaces.Transfers.IExceptionHandler;

namespace Relativity.TransferApi.Azure.Transfers.DataLake
{
	internal class DataLakeTransferFactory : ITransferFactory
	{
		/// <summary>
		/// Creates the plain Data Lake context used only by the empty-directory half of a directory
		/// transfer, keyed by the request's correlation id.
		/// </summary>
		private readonly ITransferContextFactory _adlsTransferContextFactory;
		private readonly IAuthenticationTokenGuardRepository _authenticationTokenGuardRepository;
		/// <summary>
		/// Creates the observable contexts for the blob side, with separate entry points for
		/// directory-shaped and single-file transfers.
		/// </summary>
		private readonly IObservableTransferContextFactory _blobTransferContextFactory;
		private readonly IBlobTransferManager _blobTransferManager;
		private readonly Core.Interfaces.Utility.ICancellableTaskExecutorFactory _cancellableTaskExecutorFactory;
		/// <summary>
		/// Both empty-directory managers share one interface, so only their position in the
		/// constructor (upload before download) tells them apart.
		/// </summary>
		private readonly IEmptyDirectoriesTransferManager _downloadEmptyDirectoriesTransferManager;
		private readonly IExceptionHandler _exceptionHandler;
		private readonly ILogger _logger;
		private readonly IBlobTransferAdapter _transferAdapter;
		private readonly ITransferStatusAdapter _transferStatusAdapter;
		private readonly IEmptyDirectoriesTransferManager _uploadEmptyDirectoriesTransferManager;

		public DataLakeTransferFactory
		(
			IExceptionHandler exceptionHandler,
			IBlobTransferAdapter transferAdapter,
			IBlobTransferManager blobTransferManager,
			IObservableTransferContextFactory blobTransferContextFactory,
			ITransferStatusAdapter transferStatusAdapter,
			ITransferContextFactory adlsTransferContextFactory,
			IEmptyDirectoriesTransferManager uploadEmptyDirectoriesTransferManager,
			IEmptyDirectoriesTransferManager downloadEmptyDirectoriesTransferManager,
			ILogger logger,
			Core.Interfaces.Utility.ICancellableTaskExecutorFactory cancellableTaskExecutorFactory,
			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository
		)
		{
			_exceptionHandler = exceptionHandler;
			_transferAdapter = transferAdapter;
			_blobTransferManager = blobTransferManager;
			_blobTransferContextFactory = blobTransferContextFactory;
			_transferStatusAdapter = transferStatusAdapter;
			_adlsTransferContextFactory = adlsTransferContextFactory;
			_uploadEmptyDirectoriesTransferManager = uploadEmptyDirectoriesTransferManager;
			_downloadEmptyDirectoriesTransferManager = downloadEmptyDirectoriesTransferManager;
			_logger = logger;
			_cancellableTaskExecutorFactory = cancellableTaskExecutorFactory;
			_authenticationTokenGuardRepository = authenticationTokenGuardRepository;
		}

		public ITransfer CreateFilesUpload(TransferRequest transferRequest)
		{
			// Multi-file uploads are not offered by this factory, so callers get
			// NotSupportedException and must use the directory, single-file or items entry points
			// instead.
			throw new NotSupportedException();
		}

		public ITransfer CreateDirectoryUpload(TransferRequest transferRequest)
		{
			// A directory-shaped context is needed here because the blob side walks a whole
			// directory tree rather than one file.
			IObservableTransferContext blobTransferContext = _blobTransferContextFactory.CreateForDirectoryTransfer();
			var transferDirectoryToBlob = CreateUploadDirectoryToBlob(transferRequest, blobTransferContext);

			// With NoEmptyDirectories the blob transfer is returned alone, so no Data Lake context is
			// created and no empty folders are carried over.
			if (transferRequest.Configuration.Behavior == TransferBehavior.NoEmptyDirectories)
			{
				return transferDirectoryToBlob;
			}
			// The Data Lake context takes the request's correlation id, so both halves of the
			// composite report under the same id.
			ITransferContext adlsTransferContext = _adlsTransferContextFactory.Create(transferRequest.CorrelationId);
			UploadEmptyDirectoriesToDataLake uploadEmptyDirectoriesToDataLake = CreateUploadEmptyDirectoriesToDataLake(transferRequest, adlsTransferContext);

			// A fresh aggregator factory is made per call rather than injected. The composite then
			// builds one aggregator keyed by the blob transfer's correlation id.
			var aggregatorFactory = new CompositeTransferProgressAggregatorFactory();
			// The composite runs the blob files transfer first and the empty-directory transfer
			// second, and merges their progress into one stream.
			return new UploadFullDirectoryToDataLake(transferDirectoryToBlob, uploadEmptyDirectoriesToDataLake, aggregatorFactory, _logger);
		}

		public ITransfer CreateDirectoryDownload(TransferRequest transferRequest)
		{
			IObservableTransferContext blobTransferContext = _blobTransferContextFactory.CreateForDirectoryTransfer();
			var transferDirectoryFromBlob = CreateDownloadDirectoryFromBlob(transferRequest, blobTransferContext);

			// This mirrors the upload path: with NoEmptyDirectories only the blob download is
			// returned, and no Data Lake context is created.
			if (transferRequest.Configuration.Behavior == TransferBehavior.NoEmptyDirectories)
			{
				return transferDirectoryFromBlob;
			}

			ITransferContext adlsTransferContext = _adlsTransferContextFactory.Create(transferRequest.CorrelationId);
			DownloadEmptyDirectoriesFromDataLake downloadEmptyDirectoriesFromDataLake = CreateDownloadEmptyDirectoriesFromDataLake(transferRequest, adlsTransferContext);

			var aggregatorFactory = new CompositeTransferProgressAggregatorFactory();
			return new DownloadFullDirectoryFromDataLake(transferDirectoryFromBlob, downloadEmptyDirectoriesFromDataLake, aggregatorFactory, _logger);
		}

		public ITransfer CreateFileUpload(TransferRequest transferRequest)
		{
			IObservableTransferContext blobTransferContext = _blobTransferContextFactory.CreateForFileTransfer();
			// isForFilesTransfer is true for every blob-backed guard and false only for the two
			// empty-directory guards built further down.
			TransferProgressCompletionGuard transferProgressCompletionGuard = CreateTransferProgressCompletionGuard(blobTransferContext, isForFilesTransfer: true);

			return CreateTransferForFileUpload(transferRequest, blobTransferContext, transferProgressCompletionGuard);
		}

		public ITransfer CreateFileDownload(TransferRequest transferRequest)
		{
			IObservableTransferContext blobTransferContext = _blobTransferContextFactory.CreateForFileTransfer();
			TransferProgressCompletionGuard transferProgressCompletionGuard = CreateTransferProgressCompletionGuard(blobTransferContext, isForFilesTransfer: true);

			return CreateTransferForFileDownload(transferRequest, blobTransferContext, transferProgressCompletionGuard);
		}

		public ITransfer CreateUploadItems(TransferItemsRequest transferRequest)
		{
			// Item uploads use the directory-shaped blob context and never get an empty-directory
			// step, whatever the configured behavior.
			IObservableTransferContext blobTransferContext = _blobTransferContextFactory.CreateForDirectoryTransfer();
			return CreateUploadItemsToDataLake(transferRequest, blobTransferContext);
		}

		private ITransfer CreateTransferForFileUpload(TransferRequest transferRequest, IObservableTransferContext blobTransferContext,
			ITransferProgressCompletionGuard transferProgressCompletionGuard)
		{
			// The authentication and cancellation handlers are built on the same blob context
			// passed to the transfer, so they react to that transfer's own progress events.
			AuthenticationIssueHandler authenticationIssueHandler = CreateAuthenticationIssueHandler(blobTransferContext);
			ITransferCancelledHandler transferCancelledHandler = CreateFileTransferCancellationHandler(transferRequest, blobTransferContext);
			return new UploadFileToBlob(transferRequest, _exceptionHandler, _transferAdapter, _blobTransferManager, blobTransferContext, _logger, authenticationIssueHandler, transferCancelledHandler, transferProgressCompletionGuard);
		}

		private ITransfer CreateTransferForFileDownload(TransferRequest transferRequest, IObservableTransferContext blobTransferContext,
			ITransferProgressCompletionGuard transferProgressCompletionGuard)
		{
			AuthenticationIssueHandler authenticationIssueHandler = CreateAuthenticationIssueHandler(blobTransferContext);
			ITransferCancelledHandler transferCancelledHandler = CreateFileTransferCancellationHandler(transferRequest, blobTransferContext);
			return new Blob.DownloadFileFromBlob(transferRequest, _exceptionHandler, _transferAdapter, _blobTransferManager, blobTransferContext, _logger, authenticationIssueHandler, transferCancelledHandler, transferProgressCompletionGuard);
		}

		private DownloadEmptyDirectoriesFromDataLake CreateDownloadEmptyDirectoriesFromDataLake(TransferRequest transferRequest, ITransferContext adlsTransferContext)
		{
			// The guard watches the Data Lake context with isForFilesTransfer false, because this
			// transfer reports folders rather than files.
			TransferProgressCompletionGuard transferProgressCompletionGuard = CreateTransferProgressCompletionGuard(adlsTransferContext, isForFilesTransfer: false);

			// The empty-directory cancellation handler is used here, not the file one, because
			// this side runs on an ITransferContext instead of an observable blob context.
			ITransferCancelledHandler transferCancelledHandler = CreateEmptyDirectoriesTransferCancellationHandler(transferRequest, adlsTransferContext);
			AuthenticationIssueHandler authenticationIssueHandler = CreateAuthenticationIssueHandler(adlsTransferContext);
			return new DownloadEmptyDirectoriesFromDataLake(transferRequest,
				_downloadEmptyDirectoriesTransferManager,
				adlsTransferContext,
				_exceptionHandler,
				_logger,
				authenticationIssueHandler,
				transferCancelledHandler,
				transferProgressCompletionGuard);
		}

		private UploadEmptyDirectoriesToDataLake CreateUploadEmptyDirectoriesToDataLake(TransferRequest transferRequest, ITransferContext adlsTransferContext)
		{
			TransferProgressCompletionGuard transferProgressCompletionGuard = CreateTransferProgressCompletionGuard(adlsTransferContext, isForFilesTransfer: false);

			ITransferCancelledHandler transferCancelledHandler = CreateEmptyDirectoriesTransferCancellationHandler(transferRequest, adlsTransferContext);
			AuthenticationIssueHandler authenticationIssueHandler = CreateAuthenticationIssueHandler(adlsTransferContext);
			return new UploadEmptyDirectoriesToDataLake(transferRequest,
				_uploadEmptyDirectoriesTransferManager,
				adlsTransferContext,
				_exceptionHandler,
				_logger,
				authenticationIssueHandler,
				transferCancelledHandler,
				transferProgressCompletionGuard);
		}

		private UploadDirectoryToBlob CreateUploadDirectoryToBlob(TransferRequest transferRequest, IObservableTransferContext blobTransferContext)
		{
			// Each blob directory transfer gets its own guard, cancellation handler and
			// authentication handler. None of these are shared with the empty-directory half of
			// the composite.
			TransferProgressCompletionGuard transferProgressCompletionGuard = CreateTransferProgressCompletionGuard(blobTransferContext, isForFilesTransfer: true);

			ITransferCancelledHandler transferCancelledHandler = CreateFileTransferCancellationHandler(transferRequest, blobTransferContext);
			AuthenticationIssueHandler authenticationIssueHandler = CreateAuthenticationIssueHandler(blobTransferContext);
			return new UploadDirectoryToBlob(transferRequest,
				_exceptionHandler,
				_transferStatusAdapter,
				_transferAdapter,
				_blobTransferManager,
				blobTransferContext,
				_logger,
				authenticationIssueHandler,
				transferCancelledHandler,
				transferProgressCompletionGuard);
		}

		private DownloadDirectoryFromBlob CreateDownloadDirectoryFromBlob(TransferRequest transferRequest, IObservableTransferContext blobTransferContext)
		{
			TransferProgressCompletionGuard transferProgressCompletionGuard = CreateTransferProgressCompletionGuard(blobTransferContext, isForFilesTransfer: true);

			ITransferCancelledHandler transferCancelledHandler = CreateFileTransferCancellationHandler(transferRequest, blobTransferContext);
			AuthenticationIssueHandler authenticationIssueHandler = CreateAuthenticationIssueHandler(blobTransferContext);
			return new DownloadDirectoryFromBlob(transferRequest,
				_exceptionHandler,
				_transferStatusAdapter,
				_transferAdapter,
				_blobTransferManager,
				blobTransferContext,
				_logger,
				authenticationIssueHandler,
				transferCancelledHandler,
				transferProgressCompletionGuard);
		}

		private UploadItemsToBlob CreateUploadItemsToDataLake(TransferItemsRequest transferRequest, IObservableTransferContext blobTransferContext)
		{
			// This follows the same construction as the directory upload, but it takes a
			// TransferItemsRequest, which is passed wherever a TransferRequest is expected.
			TransferProgressCompletionGuard transferProgressCompletionGuard = CreateTransferProgressCompletionGuard(blobTransferContext, isForFilesTransfer: true);

			ITransferCancelledHandler transferCancelledHandler = CreateFileTransferCancellationHandler(transferRequest, blobTransferContext);
			AuthenticationIssueHandler authenticationIssueHandler = CreateAuthenticationIssueHandler(blobTransferContext);
			return new UploadItemsToBlob(transferRequest,
				_exceptionHandler,
				_transferStatusAdapter,
				_transferAdapter,
				_blobTransferManager,
				blobTransferContext,
				_logger,
				authenticationIssueHandler,
				transferCancelledHandler,
				transferProgressCompletionGuard);
		}

		/// <summary>
		/// Each guard gets a new TransferProgressCounter, so no two transfers share a count. All
		/// guards use the same timeout from AzureConstants.
		/// </summary>
		private TransferProgressCompletionGuard CreateTransferProgressCompletionGuard(IObservable<Core.Interfaces.Dto.TransferProgress> observableContext,
			bool isForFilesTransfer) =>
			new TransferProgressCompletionGuard(_logger, observableContext, new TransferProgressCounter(), AzureConstants.TransferProgressCompletionGuardTimeout, isForFilesTransfer);

		/// <summary>
		/// Every authentication handler shares the one injected token guard repository, while
		/// watching the progress of its own context.
		/// </summary>
		private AuthenticationIssueHandler CreateAuthenticationIssueHandler(IObservable<Core.Interfaces.Dto.TransferProgress> progressObservable) =>
			new AuthenticationIssueHandler(_cancellableTaskExecutorFactory, progressObservable, _authenticationTokenGuardRepository);

		/// <summary>
		/// The handler is tied to the request's correlation id and to the observable blob context
		/// whose progress it reads.
		/// </summary>
		private ITransferCancelledHandler CreateFileTransferCancellationHandler(TransferRequest transferRequest, IObservableTransferContext observableTransferContext) =>
			new FileTransferCancellationHandler(_logger, observableTransferContext, transferRequest.CorrelationId);

		/// <summary>
		/// This is the Data Lake counterpart of the file cancellation handler, taking a plain
		/// ITransferContext and the request's correlation id.
		/// </summary>
		private ITransferCancelledHandler CreateEmptyDirectoriesTransferCancellationHandler(TransferRequest transferRequest, Core.Interfaces.Transfers.ITransferContext observableTransferContext) =>
			new EmptyDirectoriesTransferCancellationHandler(_logger, observableTransferContext, transferRequest.CorrelationId);
	}
}
