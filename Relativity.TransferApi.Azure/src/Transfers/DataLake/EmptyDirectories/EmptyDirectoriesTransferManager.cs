/*
 * Finds the directories below a source node and creates their counterparts at the destination in
 * parallel, recording each outcome in the transfer context. ExecuteAsync enumerates the source
 * lazily and keeps directory nodes. For each one it builds a request, validates it through the
 * overridable ValidateRequestAsync and calls the directory creator. Validation failures and
 * TapiException failures are reported to the context and do not stop the loop, while any other
 * exception aborts it and is unwrapped from the parallel loop's exception before being rethrown.
 * The final result is read back from the context after all directories are handled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Dasync.Collections;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Azure.Properties;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;
using InterfacesResources = Relativity.TransferApi.Interfaces.Properties.Resources;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories
{
	internal abstract class EmptyDirectoriesTransferManager : IEmptyDirectoriesTransferManager
	{
		/// <summary>
		/// Carries an OperationCanceledException through the parallel loop so AdaptException can
		/// recognise it and rethrow the original cancellation exception instead of the wrapper.
		/// </summary>
		[Serializable]
		private class WrapperException : Exception
		{
			public WrapperException(Exception wrappedException) : base(string.Empty, wrappedException)
			{
			}

			protected WrapperException()
			{
			}

			protected WrapperException(string message) : base(message)
			{
			}

			protected WrapperException(string message, Exception innerException) : base(message, innerException)
			{
			}

			protected WrapperException(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}

		private readonly IEmptyDirectoryCreator _emptyDirectoryCreator;
		private readonly IEmptyDirectoryRequestCreator _emptyDirectoryRequestCreator;
		private readonly IEnumerationOrchestrator _enumerationOrchestrator;
		private readonly ILogger _logger;

		protected EmptyDirectoriesTransferManager(ILogger logger, IEnumerationOrchestrator enumerationOrchestrator,
			IEmptyDirectoryCreator emptyDirectoryCreator, IEmptyDirectoryRequestCreator emptyDirectoryRequestCreator)
		{
			_logger = logger;
			_enumerationOrchestrator = enumerationOrchestrator;
			_emptyDirectoryCreator = emptyDirectoryCreator;
			_emptyDirectoryRequestCreator = emptyDirectoryRequestCreator;
		}

		public async Task<RawTransferResult> ExecuteAsync(INode source, INode destination, ITransferContext context, CancellationToken cancellationToken)
		{
			int degreeOfParallelism = ParallelHelper.GetMaxDegreeOfParallelismForEmptyDirectoryCreation();
			try
			{
				await FindEmptyDirectoriesAsync(source, cancellationToken).ParallelForEachAsync(async node =>
						{
							await CreateEmptyDirectoryAsync(node, source, destination, context, cancellationToken).ConfigureAwait(false);
						},
						degreeOfParallelism, cancellationToken).ConfigureAwait(false);
			}
			catch (ParallelForEachException ex)
			{
				// Only hashed paths are logged here, unlike the per-directory logs, which pass raw
				// absolute paths as sensitive data.
				_logger.WithSensitiveData(LoggerProperty.Source, source.HashedAbsolutePath).WithSensitiveData(LoggerProperty.Destination, destination.HashedAbsolutePath)
						.Error(ex, $"Empty directories creation failed, reason: {ex.Message}, inner exception reason: {ex.InnerException?.Message}");
				throw AdaptException(ex);
			}

			// Reached only when the loop finishes, so the result reflects every transferred,
			// skipped and failed report made during the loop.
			return await context.GetResultAsync().ConfigureAwait(false);
		}

		private static Exception AdaptException(ParallelForEachException ex)
		{
			// Chooses what to rethrow, in this order: a wrapped cancellation becomes its original
			// OperationCanceledException, and a TapiException or any other inner exception is
			// rethrown as is. Only a loop exception with no inner exception yields a new
			// FailedToCreateEmptyDirectoryException.
			return ex.InnerException is WrapperException wrapperException ? wrapperException.InnerException :
					ex.InnerException is TapiException tapiException ? tapiException :
					ex.InnerException != null ? ex.InnerException :
					new FailedToCreateEmptyDirectoryException(Resources.FailedToCreateEmptyDirectoryException);
		}

		/// <summary>
		/// The default accepts every request. An override signals an invalid request by throwing,
		/// and IsRequestValidAsync turns that into a skipped report.
		/// </summary>
		protected virtual Task ValidateRequestAsync(CloudInput<IReadOnlyReference, IReadOnlyReference> request)
		{
			return Task.CompletedTask;
		}

		private IAsyncEnumerable<INode> FindEmptyDirectoriesAsync(INode source, CancellationToken cancellationToken)
		{
			// Keeps every node that is an IDirectory and drops the rest. No emptiness check
			// happens here, so which directories arrive depends on what the enumeration
			// orchestrator yields.
			bool IsEmptyDirectory(INode node) => node is IDirectory;

			return _enumerationOrchestrator.LazyEnumerate(new[] {source}, cancellationToken).Where(IsEmptyDirectory);
		}

		private async Task CreateEmptyDirectoryAsync(INode currentNode, INode sourceRoot, INode destinationRoot, ITransferContext context, CancellationToken cancellationToken)
		{
			var request = _emptyDirectoryRequestCreator.CreateRequest(currentNode, sourceRoot, destinationRoot);

			if (await IsRequestValidAsync(request, context).ConfigureAwait(false))
			{
				await CreateEmptyDirectoryAsync(request, context, cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task<bool> IsRequestValidAsync(CloudInput<IReadOnlyReference, IReadOnlyReference> request, ITransferContext context)
		{
			try
			{
				await ValidateRequestAsync(request).ConfigureAwait(false);
				return true;
			}
			catch (Exception exception)
			{
				_logger.WithSensitiveData(LoggerProperty.Source, request.Source.AbsolutePath).WithSensitiveData(LoggerProperty.Destination, request.Destination.AbsolutePath)
						.Error(exception, "Empty directory failed validation, thus cannot be created.");
				// Any validation exception is wrapped in InvalidPathCharactersException and
				// reported as skipped, not failed, and the directory is not created.
				await context.ReportSkippedAsync(request.Source, request.Destination, CreateInvalidPathException(exception)).ConfigureAwait(false);
				return false;
			}
		}

		private async Task CreateEmptyDirectoryAsync(CloudInput<IReadOnlyReference, IReadOnlyReference> request, ITransferContext context, CancellationToken cancellationToken)
		{
			try
			{
				await _emptyDirectoryCreator.CreateAsync(request.Destination, cancellationToken).ConfigureAwait(false);
				await context.ReportTransferredAsync(request.Source, request.Destination).ConfigureAwait(false);
			}
			catch (TapiException ex)
			{
				_logger.WithSensitiveData(LoggerProperty.Source, request.Source.AbsolutePath).WithSensitiveData(LoggerProperty.Destination, request.Destination.AbsolutePath)
						.Error(ex, "Failed to create an empty directory.");
				// A TapiException is recorded as a failure and swallowed, so the loop moves on.
				// The directory is not reported as transferred, because that report comes after
				// the create call.
				await context.ReportFailedAsync(request.Source, request.Destination, ex).ConfigureAwait(false);
			}
			catch (OperationCanceledException ex)
			{
				// Cancellation is wrapped rather than rethrown directly, and AdaptException
				// unwraps it again after the loop. Exceptions of other types are not caught here
				// and abort the loop.
				throw new WrapperException(ex);
			}
		}

		private static InvalidPathCharactersException CreateInvalidPathException(Exception ex) =>
				new InvalidPathCharactersException(InterfacesResources.InvalidPathCharactersException, ex);
	}
}
