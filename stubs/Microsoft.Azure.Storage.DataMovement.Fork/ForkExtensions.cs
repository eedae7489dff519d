// Stand-in for the members that the vendor's modified DataMovement library adds to TransferContext,
// TransferEventArgs and TransferManager of the public 2.0.4 package (C# 14 extension members).
// The public TransferManager does the transfers; these members hook into the callbacks and events it offers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement.Dto;

namespace Microsoft.Azure.Storage.DataMovement
{
	public static class DataMovementForkExtensions
	{
		private sealed class ContextState
		{
			public IDataMovementLogger Logger;
			public ValidatePathCallbackAsync ValidateDestinationPathCallbackAsync;
			public bool CalculateShaHashes;
			public bool Hooked;
			public readonly ConcurrentDictionary<string, bool> Overwritten = new ConcurrentDictionary<string, bool>();
		}

		private static readonly ConditionalWeakTable<TransferContext, ContextState> _contexts = new ConditionalWeakTable<TransferContext, ContextState>();
		private static readonly ConditionalWeakTable<TransferEventArgs, object> _statuses = new ConditionalWeakTable<TransferEventArgs, object>();

		extension(TransferContext context)
		{
			/// <summary>The logger the transfer writes its messages to.</summary>
			public IDataMovementLogger Logger
			{
				get => _contexts.GetOrCreateValue(context).Logger;
				set => _contexts.GetOrCreateValue(context).Logger = value;
			}

			/// <summary>Whether SHA hashes of the transferred files are asked for.</summary>
			public bool CalculateShaHashes
			{
				get => _contexts.GetOrCreateValue(context).CalculateShaHashes;
				set => _contexts.GetOrCreateValue(context).CalculateShaHashes = value;
			}

			/// <summary>
			/// Called with each destination before its data is written (through the attributes callback,
			/// which the library calls for every file); what it throws fails that file. Setting it also
			/// makes the context tell, on each transferred file, whether it was copied or overwritten.
			/// </summary>
			public ValidatePathCallbackAsync ValidateDestinationPathCallbackAsync
			{
				get => _contexts.GetOrCreateValue(context).ValidateDestinationPathCallbackAsync;
				set
				{
					ContextState state = _contexts.GetOrCreateValue(context);
					state.ValidateDestinationPathCallbackAsync = value;
					Hook(context, state);
				}
			}
		}

		private static readonly ConditionalWeakTable<DownloadDirectoryOptions, object> _segmentSizes = new ConditionalWeakTable<DownloadDirectoryOptions, object>();

		extension(DownloadDirectoryOptions options)
		{
			/// <summary>How many blobs one listing request asks for; the public library uses its own size.</summary>
			public int RemoteEnumerationSegmentSize
			{
				get => _segmentSizes.TryGetValue(options, out object size) ? (int)size : 0;
				set
				{
					_segmentSizes.Remove(options);
					_segmentSizes.Add(options, value);
				}
			}
		}

		extension(TransferEventArgs args)
		{
			/// <summary>How the file was written; null where the library did not tell.</summary>
			public TransferItemStatus? Status => _statuses.TryGetValue(args, out object status) ? (TransferItemStatus?)status : null;
		}

		extension(TransferManager)
		{
			/// <summary>
			/// Uploads a list of local files, each to its destination path under <paramref name="destination"/>,
			/// reporting every file through the events of <paramref name="context"/> as a directory transfer does.
			/// </summary>
			public static Task<TransferStatus> UploadAsync(IEnumerable<TransferItem> sourceItems, CloudBlobDirectory destination, UploadDirectoryOptions options,
				DirectoryTransferContext context, CancellationToken cancellationToken)
			{
				return UploadItemsAsync(sourceItems, destination, options, context, cancellationToken);
			}
		}

		private static void Hook(TransferContext context, ContextState state)
		{
			if (state.Hooked)
			{
				return;
			}

			state.Hooked = true;
			SetAttributesCallbackAsync setAttributes = context.SetAttributesCallbackAsync;
			context.SetAttributesCallbackAsync = async (source, destination) =>
			{
				ValidatePathCallbackAsync validate = state.ValidateDestinationPathCallbackAsync;
				if (validate != null)
				{
					await validate(destination).ConfigureAwait(false);
				}

				if (setAttributes != null)
				{
					await setAttributes(source, destination).ConfigureAwait(false);
				}
			};

			ShouldOverwriteCallbackAsync shouldOverwrite = context.ShouldOverwriteCallbackAsync;
			if (shouldOverwrite != null)
			{
				context.ShouldOverwriteCallbackAsync = async (source, destination) =>
				{
					bool overwrite = await shouldOverwrite(source, destination).ConfigureAwait(false);
					if (overwrite)
					{
						state.Overwritten[Key(destination)] = true;
					}

					return overwrite;
				};
			}

			context.FileTransferred += (sender, args) =>
			{
				TransferItemStatus status = state.Overwritten.TryRemove(Key(args.Destination), out _) ? TransferItemStatus.Overwritten : TransferItemStatus.Copied;
				_statuses.Remove(args);
				_statuses.Add(args, status);
			};
		}

		private static string Key(object item)
		{
			switch (item)
			{
				case CloudBlob blob:
					return blob.Uri.AbsoluteUri;
				case Microsoft.Azure.Storage.File.CloudFile file:
					return file.Uri.AbsoluteUri;
				case string path:
					return Path.GetFullPath(path);
				default:
					return item?.ToString() ?? string.Empty;
			}
		}

		private static async Task<TransferStatus> UploadItemsAsync(IEnumerable<TransferItem> sourceItems, CloudBlobDirectory destination, UploadDirectoryOptions options,
			DirectoryTransferContext context, CancellationToken cancellationToken)
		{
			long bytes = 0, transferred = 0, skipped = 0, failed = 0;
			object gate = new object();
			int parallel = Math.Max(1, TransferManager.Configurations.ParallelOperations);
			using (var throttle = new SemaphoreSlim(parallel))
			{
				var running = new List<Task>();
				foreach (TransferItem item in sourceItems)
				{
					cancellationToken.ThrowIfCancellationRequested();
					await throttle.WaitAsync(cancellationToken).ConfigureAwait(false);
					running.Add(Task.Run(async () =>
					{
						try
						{
							CloudBlockBlob blob = destination.GetBlockBlobReference(item.Destination.Replace('\\', '/').TrimStart('/'));
							if (context.ShouldTransferCallbackAsync != null
								&& !await context.ShouldTransferCallbackAsync(item.Source, blob).ConfigureAwait(false))
							{
								return;
							}

							var single = new SingleTransferContext
							{
								ClientRequestId = context.ClientRequestId,
								LogLevel = context.LogLevel,
								ShouldOverwriteCallbackAsync = context.ShouldOverwriteCallbackAsync,
								SetAttributesCallbackAsync = context.SetAttributesCallbackAsync,
							};
							single.FileTransferred += (sender, args) =>
							{
								long length = new FileInfo(item.Source).Length;
								lock (gate) { transferred++; bytes += length; }
								Raise(context, "OnTransferSuccess", args);
							};
							single.FileSkipped += (sender, args) =>
							{
								lock (gate) { skipped++; }
								Raise(context, "OnTransferSkipped", args);
							};
							single.FileFailed += (sender, args) =>
							{
								lock (gate) { failed++; }
								Raise(context, "OnTransferFailed", args);
							};

							try
							{
								var uploadOptions = new UploadOptions { PreserveSMBAttributes = options?.PreserveSMBAttributes ?? false };
								await TransferManager.UploadAsync(item.Source, blob, uploadOptions, single, cancellationToken).ConfigureAwait(false);
							}
							catch (TransferException) when (!cancellationToken.IsCancellationRequested)
							{
								// Reported through the events above, as a directory transfer reports its files.
							}
							catch (IOException) when (!cancellationToken.IsCancellationRequested)
							{
							}

							TransferStatus status;
							lock (gate) { status = new TransferStatus(bytes, transferred, skipped, failed); }
							context.ProgressHandler?.Report(status);
						}
						finally
						{
							throttle.Release();
						}
					}, cancellationToken));
				}

				await Task.WhenAll(running).ConfigureAwait(false);
			}

			return new TransferStatus(bytes, transferred, skipped, failed);
		}

		private static void Raise(TransferContext context, string method, TransferEventArgs args)
		{
			// The library raises its context events only from inside; the list upload reports its files
			// through the same internal methods.
			typeof(TransferContext)
				.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(context, new object[] { args });
		}
	}
}
