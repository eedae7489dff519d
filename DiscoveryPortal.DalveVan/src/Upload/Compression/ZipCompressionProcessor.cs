/*
 * Turns file groups into zip containers for upload. Each group name gets its own ContainerWriter
 * in a staging folder under the temp path, and files are written as zip entries one by one. A
 * container is handed out whenever the writer reports it full, plus once more for any leftover
 * files at the end of the group. Initialize must run first to create the staging folder, and
 * because Process is an async iterator, no work happens until the caller enumerates it.
 */
#nullable enable

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;
using System;

namespace DiscoveryPortal.DalveVan.Upload.Compression;

internal sealed class ZipCompressionProcessor : ICompressionProcessor, IRequireInitialization
{
    /// <summary>
    /// Writers persist across Process calls, so a group name seen again reuses its existing writer
    /// instead of starting fresh.
    /// </summary>
    private readonly Dictionary<FileGroupName, ContainerWriter> containerWriters = new();
    private readonly CancellationToken cancellationToken;
    private readonly CompressionSettings settings;
    private readonly DirectoryPath stagingDirectory;

    public event FileCompressedDelegate? FileCompressed;

    public event FileGroupCompressionCompletedDelegate? FileGroupCompressionCompleted;

    public ZipCompressionProcessor(JobDefinitionId jobDefinitionId, CompressionSettings settings,
        CancellationToken cancellationToken)
    {
        this.settings = settings;
        this.cancellationToken = cancellationToken;
        stagingDirectory = DirectoryPath.TempPath().CombineDirectory(jobDefinitionId.ToString());
    }

    public Task Initialize()
    {
        stagingDirectory.EnsureExists();
        return Task.CompletedTask;
    }

    public async IAsyncEnumerable<UploadContainer> Process(FileGroup input)
    {
        if (!containerWriters.TryGetValue(input.Name, out var containerWriter))
        {
            containerWriter = new ContainerWriter(stagingDirectory, input.Name, settings.PartitionThreshold);
            containerWriters.Add(input.Name, containerWriter);
        }

        foreach (var nativeFile in input.Files)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A .ufdr file is accepted only as the sole file of a group. The check runs per file,
            // so entries ahead of it in the same group have already been written when it throws.
            if (input.Files.Count > 1 && PathUtils.GetExtension(nativeFile).Equals(".ufdr", StringComparison.OrdinalIgnoreCase))
                throw new Exception(
                    $"UFDR files cannot be processed on a non-UFDR upload. Please remove the UFDR file from the list and re-upload.");

            var takeOwnership = input.Files.Count == 1 && PathUtils.GetExtension(nativeFile).Equals(".zip", StringComparison.OrdinalIgnoreCase);

            UploadContainer? container = null;

            var compressedFile = await containerWriter.WriteZipEntryAsync(input, nativeFile, takeOwnership);

            // Deletion happens after the entry is written and before the event fires, so handlers
            // receive a file that may no longer exist.
            if (settings.DeleteSourceFiles) compressedFile.File.Delete();

            FileCompressed?.Invoke(compressedFile.File, compressedFile.UncompressedSize,
                compressedFile.CompressedSize);

            if (!containerWriter.IsContainerFull) continue;

            var completedContainer = containerWriter.CompleteAndCreateNext();

            FileGroupCompressionCompleted?.Invoke(input, completedContainer);

            container = completedContainer;

            yield return container;
        }

        // The partially filled container is flushed at the end of each call, so a group whose
        // files never filled a container still yields exactly one container, while a call that
        // wrote nothing yields none.
        if (!containerWriter.ActiveContainerHasFiles) yield break;

        var tailContainer = containerWriter.CompleteAndCreateNext();

        FileGroupCompressionCompleted?.Invoke(input, tailContainer);

        yield return tailContainer;
    }
}
