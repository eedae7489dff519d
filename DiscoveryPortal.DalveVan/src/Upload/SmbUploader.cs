/*
 * Copies one upload container's file into the directory named by its upload URI's local path, and
 * reports the start, running byte totals and completion through events. Write creates the
 * directory, checks cancellation and then streams the file in chunks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using VELMELIA.Communicator;

namespace DiscoveryPortal.DalveVan.Upload
{
    internal sealed class SmbUploader : IContainerWriter
    {
        private readonly CancellationToken cancellationToken;
        private readonly ReviewSettings settings;
        private UploadSettings uploadSettings;

        public event UploadContainerWriteCompleteDelegate? UploadContainerWriteComplete;

        public event UploadContainerWriteProgressDelegate? UploadContainerWriteProgress;

        public event UploadContainerWriteStartDelegate? UploadContainerWriteStart;

        public SmbUploader(ReviewSettings settings, UploadSettings uploadSettings,  CancellationToken cancellationToken)
        {
            this.settings = settings;
            this.cancellationToken = cancellationToken;
            this.uploadSettings = uploadSettings;
        }

        public async Task Write(UploadContainer input)
        {
            UploadContainerWriteStart?.Invoke(input);
            var outputDir = new DirectoryPath(input.UploadUri.LocalPath);
            outputDir.EnsureExists();
            cancellationToken.ThrowIfCancellationRequested();
            await UploadFileAsync(input, outputDir, cancellationToken);
            // Completion reports the container's CompressedBytes rather than the number of bytes
            // copied.
            UploadContainerWriteComplete?.Invoke(input, input.CompressedBytes);
        }

        private async Task UploadFileAsync(UploadContainer container, DirectoryPath outputDir, CancellationToken cancellation)
        {
            // Prefers the source file when one is set; a .ufdr source, matched case-insensitively,
            // is stored as DEFAULT.ZIP, and any other file keeps the archive's file name.
            var sourceFilePath = !string.IsNullOrWhiteSpace(container.SourceFilePath) ? container.SourceFilePath : container.ArchivePath.FullPath;
            var fileName = PathUtils.GetExtension(sourceFilePath)?.ToLower() == ".ufdr" ? "DEFAULT.ZIP" : container.ArchivePath.FileName;
            var sourceFile = new FilePath(sourceFilePath);
            var destinationFile = outputDir.ToFile(fileName);
            using var source = sourceFile.OpenRead();
            // OpenWrite doesn't truncate, so the target is cut to zero length before copying
            // to drop any old bytes past the end of a shorter file.
            using var target = destinationFile.OpenWrite();
            target.SetLength(0);
            // Copies in 1 MiB chunks with progress giving the running total, so a 2.5 MiB file
            // reports 1048576, 2097152 and 2621440.
            var buffer = new byte[1024 * 1024];
            int bytesRead = 0;
            var uploadedBytes = 0L;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Cancellation is checked after each read and before its write, so a cancel leaves
                // a partly written target.
                cancellation.ThrowIfCancellationRequested();
                uploadedBytes += bytesRead;
                await target.WriteAsync(buffer, 0, bytesRead, cancellation);
                UploadContainerWriteProgress?.Invoke(container, uploadedBytes);
            }
        }
    }
}
