/*
 * Runs Azure uploads and downloads of single files, whole directories or a stream of discrete
 * items through one shared pipeline. Each public method hands one of two ExecuteTransferAsync
 * overloads a delegate that builds the transfer. That overload creates a per-call logger and
 * authentication service, then a token guard repository, the transfer, an enumeration factory, an
 * executor factory and an executor, and awaits the run. The token guard repository goes to both
 * the transfer factory and the executor. Derived classes supply the transfer and enumeration
 * factories, and the authentication service is disposed asynchronously once all other resources
 * have been released.
 */
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Clients;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;
using Relativity.TransferApi.Core.Interfaces.Logging;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Core.Utility.Adapters;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Polly;
using ILogger = Serilog.ILogger;
using IDirectory = Relativity.DataTransfer.Nodes.IDirectory;
using IFile = Relativity.DataTransfer.Nodes.IFile;
using INode = Relativity.DataTransfer.Nodes.INode;

namespace Relativity.TransferApi.Azure.Transfers
{
	/// <summary>
	/// Holds no per-transfer state in fields, so concurrent calls on one instance each get their
	/// own logger, authentication service, token guard repository, transfer and executor.
	/// </summary>
	internal abstract class TransferFacade : ITransferFacade
	{
		/// <summary>
		/// Built once per facade and reused; each call asks it for a fresh validator based on that
		/// call's source, direction and options.
		/// </summary>
		private readonly AuthenticationValidatorFactory _authenticationValidatorFactory;
		/// <summary>
		/// Turns the base logger from AzureClientConfiguration into a logger scoped to one
		/// transfer's correlation id, direction and object type.
		/// </summary>
		private readonly ILoggerConfigurator _loggerConfigurator;
		/// <summary>
		/// Receives the options copy made in CreateTransfer and the same token guard repository
		/// that is later handed to the executor.
		/// </summary>
		protected abstract ITransferFactory GetTransferFactory(Guid correlationId, TransferOptions transferOptions, 			   TransferDirection transferDirection, IAuthenticationService authenticationService, 			   IAuthenticationTokenGuardRepository authenticationTokenGuardRepository, ILogger logger);
		/// <summary>
		/// Used only by the node-based ExecuteTransferAsync overload; UploadItemsAsync supplies its
		/// own enumeration factory instead.
		/// </summary>
		protected abstract IEnumerationFactory GetEnumerationFactory(IAuthenticationService authenticationService, 			ILogger logger, TransferOptions transferOptions, Guid correlationId);
		/// <summary>
		/// Supplies the status handler, telemetry sinks, context, client name, toggle provider,
		/// authentication provider and base logger used on every call.
		/// </summary>
		protected AzureClientConfiguration AzureClientConfiguration { get; }
		protected CrossPlatform CrossPlatform { get; }
		/// <summary>
		/// Delegates to the main constructor with a new LoggerConfigurator.
		/// </summary>
		protected TransferFacade(AzureClientConfiguration azureClientConfiguration)
			: this(azureClientConfiguration, new LoggerConfigurator()) { }
		/// <summary>
		/// Accepts a logger configurator so per-transfer logger setup can be replaced; the
		/// validator factory is always created here.
		/// </summary>
		protected TransferFacade(AzureClientConfiguration azureClientConfiguration,
			ILoggerConfigurator loggerConfigurator)
		{
			AzureClientConfiguration = azureClientConfiguration;
			_loggerConfigurator = loggerConfigurator;
			CrossPlatform = CrossPlatform.Instance;
			_authenticationValidatorFactory = new AuthenticationValidatorFactory();
		}
		/// <summary>
		/// Passes the source directory node so the authentication validator can be built from it.
		/// </summary>
		public async Task<TransferResult> UploadDirectoryAsync(Guid correlationId, IDirectory source, 			IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken)
		{
			return await ExecuteTransferAsync(
				source,
				correlationId,
				transferOptions,
				TransferDirection.Upload,
				TransferObjectType.Directory,
				(authenticationService, logger, authenticationTokenGuardProvider) => CreateDirectoryUploadTransfer(correlationId,
				source, destination, transferOptions, logger, authenticationTokenGuardProvider, authenticationService), cancellationToken)
				.ConfigureAwait(false);
		}
		/// <summary>
		/// Same pipeline as directory upload, but tagged as a single-file transfer for logging and
		/// validation.
		/// </summary>
		public async Task<TransferResult> UploadFileAsync(Guid correlationId, IFile source, 			IFile destination, TransferOptions transferOptions, CancellationToken cancellationToken)
		{
			return await ExecuteTransferAsync(
				source,
				correlationId,
				transferOptions,
				TransferDirection.Upload,
				TransferObjectType.File,
				(authenticationService, logger, authenticationTokenGuardProvider) => CreateFileUploadTransfer(correlationId,
				source, destination, transferOptions, logger, authenticationTokenGuardProvider, authenticationService), cancellationToken)
				.ConfigureAwait(false);
		}
		/// <summary>
		/// The method is not async, so the NotSupportedException is thrown on the call itself,
		/// before any task exists to await.
		/// </summary>
		public Task<TransferResult> UploadFilesAsync(Guid correlationId, IEnumerable<IFile> source, 			IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Has no single source node, so it uses the overload that builds the validator with a null
		/// source. It supplies an items-specific enumeration factory that obtains file sizes
		/// through a FileSizeProviderFactory.
		/// </summary>
		public async Task<TransferResult> UploadItemsAsync(Guid correlationId, IAsyncEnumerable<TransferItem> transferItems, 			IDirectory destinationRoot, TransferOptions transferOptions, CancellationToken cancellationToken)
		{
			return await ExecuteTransferAsync(
				correlationId,
				transferOptions,
				TransferDirection.Upload,
				TransferObjectType.DiscreteFiles,
				logger => new UploadItemsEnumerationFactory(new FileSizeProviderFactory(CrossPlatform.Instance, logger), logger),
				(authenticationService, logger, authenticationTokenGuardProvider) => CreateUploadItemsTransfer(correlationId,
				transferItems, destinationRoot, transferOptions, logger, authenticationService, authenticationTokenGuardProvider), cancellationToken)
				.ConfigureAwait(false);
		}
		/// <summary>
		/// Mirror of UploadDirectoryAsync with the download direction; the source node still drives
		/// validator creation.
		/// </summary>
		public async Task<TransferResult> DownloadDirectoryAsync(Guid correlationId, IDirectory source, 			IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken)
		{
			return await ExecuteTransferAsync(
				source,
				correlationId,
				transferOptions,
				TransferDirection.Download,
				TransferObjectType.Directory,
				(authenticationService, logger, authenticationTokenGuardProvider) => CreateDirectoryDownloadTransfer(correlationId,
				source, destination, transferOptions, logger, authenticationTokenGuardProvider, authenticationService), cancellationToken)
				.ConfigureAwait(false);
		}
		/// <summary>
		/// Mirror of UploadFileAsync with the download direction.
		/// </summary>
		public async Task<TransferResult> DownloadFileAsync(Guid correlationId, IFile source, 			IFile destination, TransferOptions transferOptions, CancellationToken cancellationToken)
		{
			return await ExecuteTransferAsync(
				source,
				correlationId,
				transferOptions,
				TransferDirection.Download,
				TransferObjectType.File,
				(authenticationService, logger, authenticationTokenGuardProvider) => CreateFileDownloadTransfer(correlationId,
				source, destination, transferOptions, logger, authenticationTokenGuardProvider, authenticationService), cancellationToken)
				.ConfigureAwait(false);
		}
		/// <summary>
		/// Virtual so a derived class can substitute the executor factory; the caller disposes
		/// whatever is returned once the transfer has finished.
		/// </summary>
		protected virtual ITransferExecutorFactory GetTransferExecutorFactory(ILogger logger)
		{
			return new TransferExecutorFactory(logger);
		}
		/// <summary>
		/// Helper for derived classes that converts a RetryPolicyDefinition into a synchronous
		/// Polly policy via the single-enumeration adapter, which logs through the given logger.
		/// </summary>
		protected static ISyncPolicy CreateEnumerationRetryPolicy(RetryPolicyDefinition retryPolicyDefinition, 			ILogger logger)
		{
			var policyAdapter = new SingleEnumerationRetryPolicyAdapter(logger);
			return policyAdapter.AdaptToSyncPolicy(retryPolicyDefinition);
		}
		/// <summary>
		/// The try/finally wraps all three using blocks. Disposal order is therefore executor,
		/// executor factory, transfer, and the authentication service comes last. If the logger or
		/// authentication service creation throws, nothing has been created that needs disposing.
		/// </summary>
		private async Task<TransferResult> ExecuteTransferAsync(INode source, 			Guid correlationId, TransferOptions transferOptions, TransferDirection transferDirection,
			TransferObjectType transferObjectType, Func<IAuthenticationService, ILogger, IAuthenticationTokenGuardRepository, ITransfer> transferCreator, 			CancellationToken cancellationToken)
		{
			ILogger logger = ConfigureLogger(correlationId, transferDirection, transferObjectType);
			// Created before the try block, so a failure here skips the finally; a null result is
			// tolerated by the null check there.
			IAuthenticationService authenticationService = GetAuthenticationService(source, 					transferDirection, transferOptions, logger);
			try
			{
				// One repository per call, shared by the transfer factory and the executor so both
				// work against the same token guards.
				IAuthenticationTokenGuardRepository authenticationTokenGuardRepository =
					new AuthenticationTokenGuardRepository(logger);
				// The transfer is built before the enumeration factory; if the delegate throws,
				// the finally still disposes the authentication service.
				using (ITransfer transfer = transferCreator(authenticationService, logger, authenticationTokenGuardRepository))
				{
					IEnumerationFactory enumerationFactory = GetEnumerationFactory(authenticationService, 						logger, transferOptions, correlationId);
					using (ITransferExecutorFactory executorFactory =
						GetTransferExecutorFactory(logger))
					{
						// Everything the executor needs apart from the transfer itself comes from
						// AzureClientConfiguration, the caller's options and the objects created
						// above.
						using (ITransferExecutor transferExecutor = executorFactory.Create(
							correlationId,
							AzureClientConfiguration.TransferStatusHandler,
							transferOptions,
							AzureClientConfiguration.TelemetrySinks,
							AzureClientConfiguration.RelativityContext,
							AzureClientConfiguration.ClientName,
							AzureClientConfiguration.ToggleProvider,
							enumerationFactory,
							authenticationTokenGuardRepository
						))
						{
							// Awaiting inside the using blocks keeps the executor, factory and
							// transfer alive until the run completes. Returning the task unawaited
							// would dispose them while the transfer was still running.
							return await ExecuteAsync(transfer, logger, transferExecutor, cancellationToken)
                                          .ConfigureAwait(false);
						}
					}
				}
			}
			finally
			{
				// Disposal is awaited, so the returned task completes only after the
				// authentication service is released, whether the transfer succeeded or threw.
				if (authenticationService != null)
				{
					await authenticationService.DisposeAsync();
				}
			}
		}
		/// <summary>
		/// Differs from the node overload only in passing a null source to the validator and taking
		/// the enumeration factory from a caller-supplied delegate; disposal order is identical.
		/// </summary>
		private async Task<TransferResult> ExecuteTransferAsync(Guid correlationId, 			TransferOptions transferOptions, TransferDirection transferDirection,
			TransferObjectType transferObjectType, Func<ILogger, IEnumerationFactory> enumerationFactoryCreator, 			Func<IAuthenticationService, ILogger, IAuthenticationTokenGuardRepository, ITransfer> transferCreator, CancellationToken cancellationToken)
		{
			ILogger logger = ConfigureLogger(correlationId, transferDirection, transferObjectType);
			IAuthenticationService authenticationService = GetAuthenticationService(null, transferDirection, 				transferOptions, logger);
			try
			{
				IAuthenticationTokenGuardRepository authenticationTokenGuardRepository =
					new AuthenticationTokenGuardRepository(logger);
				using (ITransfer transfer = transferCreator(authenticationService, logger, authenticationTokenGuardRepository))
				{
					// Called with the per-transfer logger, so the enumeration factory's logging
					// carries the same correlation context.
					IEnumerationFactory enumerationFactory = enumerationFactoryCreator(logger);
					using (ITransferExecutorFactory executorFactory =
						GetTransferExecutorFactory(logger))
					{
						using (ITransferExecutor transferExecutor = executorFactory.Create(
							correlationId,
							AzureClientConfiguration.TransferStatusHandler,
							transferOptions,
							AzureClientConfiguration.TelemetrySinks,
							AzureClientConfiguration.RelativityContext,
							AzureClientConfiguration.ClientName,
							AzureClientConfiguration.ToggleProvider,
							enumerationFactory,
							authenticationTokenGuardRepository
						))
						{
							return await ExecuteAsync(transfer, logger, transferExecutor, cancellationToken)
											.ConfigureAwait(false);
						}
					}
				}
			}
			finally
			{
				if (authenticationService != null)
				{
					await authenticationService.DisposeAsync();
				}
			}
		}
		/// <summary>
		/// Brackets the run with StartOperation and either EndOperation (through LogResult) or
		/// ErrorOperation. The bare throw preserves the original stack trace. Cancellation surfaces
		/// here as an OperationCanceledException and is logged as an error before being rethrown.
		/// </summary>
		private static async Task<TransferResult> ExecuteAsync(ITransfer transfer, 			ILogger logger, ITransferExecutor transferExecutor, CancellationToken cancellationToken)
		{
			try
			{
				logger.StartOperation(Operation.Transfer);
				TransferResult result = await transferExecutor.ExecuteAsync(transfer, cancellationToken).ConfigureAwait(false);
				LogResult(result, logger);
				return result;
			}
			catch (Exception ex)
			{
				logger.ErrorOperation(ex, Operation.Transfer, 					"This exception is thrown to the client.");
				throw;
			}
		}
		/// <summary>
		/// Combines the correlation id, direction and object type with the configured base logger,
		/// so every later log entry for the call carries them.
		/// </summary>
		private ILogger ConfigureLogger(Guid correlationId, TransferDirection transferDirection, 			TransferObjectType transferObjectType)
		{
			return _loggerConfigurator.ConfigureForTransfer(correlationId, transferDirection, transferObjectType, AzureClientConfiguration.Logger);
		}
		/// <summary>
		/// A fresh validator is built per call and handed, with the configured authentication
		/// provider, to TransferAuthenticationServiceFactory; the source may be null for item
		/// transfers.
		/// </summary>
		private IAuthenticationService GetAuthenticationService(INode source, TransferDirection transferDirection, TransferOptions transferOptions, ILogger logger)
		{
			IAuthenticationValidator<TapiStorageCredentials> authenticationValidator = _authenticationValidatorFactory.Create(source, transferDirection, transferOptions, logger);
			return TransferAuthenticationServiceFactory.Create(AzureClientConfiguration.AuthenticationProvider, authenticationValidator, transferOptions, logger);
		}
		/// <summary>
		/// The CreateXxxTransfer helpers differ only in direction and in which ITransferFactory
		/// method the selector calls on the shared request.
		/// </summary>
		private ITransfer CreateDirectoryUploadTransfer(Guid correlationId, 			INode source, INode destination, TransferOptions configuration, 			ILogger logger, IAuthenticationTokenGuardRepository authenticationTokenGuardRepository, IAuthenticationService authenticationService)
		{
			return CreateTransfer(correlationId, source, destination, configuration, TransferDirection.Upload,
				(factory, transferRequest) => factory.CreateDirectoryUpload(transferRequest), authenticationTokenGuardRepository,
				logger, authenticationService);
		}
		private ITransfer CreateFileUploadTransfer(Guid correlationId, 			INode source, INode destination, TransferOptions configuration, 			ILogger logger, IAuthenticationTokenGuardRepository authenticationTokenGuardRepository, IAuthenticationService authenticationService)
		{
			return CreateTransfer(correlationId, source, destination, configuration, TransferDirection.Upload,
				(factory, transferRequest) => factory.CreateFileUpload(transferRequest), authenticationTokenGuardRepository,
				logger, authenticationService);
		}
		private ITransfer CreateDirectoryDownloadTransfer(Guid correlationId, 			INode source, INode destination, TransferOptions configuration, 			ILogger logger, IAuthenticationTokenGuardRepository authenticationTokenGuardRepository, IAuthenticationService authenticationService)
		{
			return CreateTransfer(correlationId, source, destination, configuration, TransferDirection.Download,
				(factory, transferRequest) => factory.CreateDirectoryDownload(transferRequest), authenticationTokenGuardRepository,
				logger, authenticationService);
		}
		/// <summary>
		/// Typed with IFile rather than INode, unlike the sibling helpers; the arguments are still
		/// passed as nodes to CreateTransfer.
		/// </summary>
		private ITransfer CreateFileDownloadTransfer(Guid correlationId, 			IFile source, IFile destination, TransferOptions transferOptions, 			ILogger logger, 			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository,
			IAuthenticationService authenticationService)
		{
			return CreateTransfer(correlationId, source, destination, transferOptions, TransferDirection.Download,
				(factory, transferRequest) => factory.CreateFileDownload(transferRequest), authenticationTokenGuardRepository,
				logger, authenticationService);
		}
		/// <summary>
		/// Note the argument order: this overload takes the authentication service before the token
		/// guard repository, the reverse of the node-based helpers.
		/// </summary>
		private ITransfer CreateUploadItemsTransfer(Guid correlationId, 			IAsyncEnumerable<TransferItem> transferItems, IDirectory destinationRoot, 			TransferOptions transferOptions, ILogger logger, 			IAuthenticationService authenticationService, 			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository)
		{
			return CreateTransfer(correlationId, transferItems, destinationRoot, transferOptions, TransferDirection.Upload,
				(factory, transferRequest) => factory.CreateUploadItems(transferRequest), authenticationService,
				authenticationTokenGuardRepository, logger);
		}
		/// <summary>
		/// Builds the factory and the request from the same result of configuration.Copy(), not
		/// from the caller's options object, then lets the selector pick the concrete transfer.
		/// </summary>
		private ITransfer CreateTransfer(Guid correlationId, INode source, 			INode destination, TransferOptions configuration, 			TransferDirection transferDirection, 			Func<ITransferFactory, TransferRequest, 			ITransfer> transferSelector, 			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository,
			ILogger logger, IAuthenticationService authenticationService)
		{
			TransferOptions options = configuration.Copy();
			ITransferFactory transferFactory = GetTransferFactory(correlationId, options, 				transferDirection, authenticationService, authenticationTokenGuardRepository, logger);
			var transferRequest = new TransferRequest(correlationId, source, destination, options);
			return transferSelector(transferFactory, transferRequest);
		}
		/// <summary>
		/// Same steps as the node overload, but wraps the async item stream and destination root in
		/// a TransferItemsRequest.
		/// </summary>
		private ITransfer CreateTransfer(Guid correlationId, IAsyncEnumerable<TransferItem> transferItems, 			IDirectory destinationRoot, TransferOptions configuration, 			TransferDirection transferDirection, 			Func<ITransferFactory, TransferItemsRequest, 			ITransfer> transferSelector, IAuthenticationService authenticationService, 			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository, 			ILogger logger)
		{
			TransferOptions options = configuration.Copy();
			ITransferFactory transferFactory = GetTransferFactory(correlationId, options, 				transferDirection, authenticationService, authenticationTokenGuardRepository, logger);
			var transferItemsRequest = new TransferItemsRequest(correlationId, transferItems, destinationRoot, options);
			return transferSelector(transferFactory, transferItemsRequest);
		}
		/// <summary>
		/// Attaches each metric as a structured log property and closes the Transfer operation.
		/// Elapsed uses the TimeSpan "g" format, so 1 minute 5.5 seconds is logged as "0:01:05.5".
		/// </summary>
		private static void LogResult(TransferResult result, ILogger logger)
		{
			logger
				.ForContext("Elapsed", result.Elapsed.ToString("g"))
				.ForContext("TotalBytes", result.TotalBytes)
				.ForContext("TotalFiles", result.TotalFiles)
				.ForContext("TotalFilesFailed", result.TotalFilesFailed)
				.ForContext("TotalFilesSkipped", result.TotalFilesSkipped)
				.ForContext("TotalEmptyDirectories", result.TotalEmptyDirectories)
				.ForContext("TotalEmptyDirectoriesFailed", result.TotalEmptyDirectoriesFailed)
				.ForContext("TotalEmptyDirectoriesSkipped", result.TotalEmptyDirectoriesSkipped)
				.ForContext("State", result.State.Status)
				.ForContext("StateStatusCode", result.State.StatusCode)
				.ForContext("TotalRequestedBytes", result.TotalRequestedBytes)
				.ForContext("TotalRequestedFiles", result.TotalRequestedFiles)
				.ForContext("MostFrequentException", result.MostFrequentException)
				.EndOperation(Operation.Transfer, "This result is returned to the client.");
		}
	}
}
