/*
 * Uploads each archive container to an FTP server through the Chilkat Ftp2 client and then deletes
 * the local archive. Write raises the start event, runs the upload synchronously, deletes the
 * archive and raises the complete event with the byte count. If every try fails, the exception
 * leaves Write before the delete and the complete event. Each try opens a new connection, starts
 * an asynchronous Chilkat transfer and polls it every 100 ms. Progress entries feed a delegate
 * that stores the byte count in a counter shared with the retry loop. The cancellation token is
 * checked before each try and on every poll.
 */
using Chilkat;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Jobs;
using VELMELIA.Communicator;
using VELMELIA.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DiscoveryPortal.DalveVan.Upload
{
    internal sealed class FtpContainerWriter : IContainerWriter
    {
        public const string ChilkatBundleKey = "<CHILKAT_UNLOCK_CODE>";

        public event UploadContainerWriteCompleteDelegate UploadContainerWriteComplete;
        public event UploadContainerWriteProgressDelegate UploadContainerWriteProgress;
        public event UploadContainerWriteStartDelegate UploadContainerWriteStart;
        private readonly CancellationToken cancellationToken;
        private readonly ReviewSettings settings;
        private readonly UploadSettings uploadSettings;
        private readonly JobDefinitionId jobDefinitionId;
        private readonly ICredentialRepository credentialManager;

        public FtpContainerWriter(ReviewSettings settings,
                                  UploadSettings uploadSettings,
                                  JobDefinitionId jobDefinitionId,
                                  ICredentialRepository credentialManager,
                                  CancellationToken cancellationToken)
        {
            this.settings = settings;
            this.uploadSettings = uploadSettings;
            this.cancellationToken = cancellationToken;
            this.credentialManager = credentialManager;
            this.jobDefinitionId = jobDefinitionId;
        }

        /// <summary>
        /// Runs once per process, before this class creates any Ftp2 client, so the Chilkat bundle
        /// is unlocked before the first connection.
        /// </summary>
        static FtpContainerWriter()
        {
            new Global().UnlockBundle(ChilkatBundleKey);
        }

        /// <summary>
        /// Despite the Task return type, all work happens on the calling thread, and the returned
        /// task is already completed.
        /// </summary>
        public System.Threading.Tasks.Task Write(UploadContainer input)
        {
            UploadContainerWriteStart?.Invoke(input);
            cancellationToken.ThrowIfCancellationRequested();

            var bytesWritten = AttemptToUploadSegment(input, cancellationToken);

            DeleteArchive(input.ArchivePath);

            UploadContainerWriteComplete?.Invoke(input, bytesWritten);

            return System.Threading.Tasks.Task.CompletedTask;
        }

        private long AttemptToUploadSegment(UploadContainer uploadContainer, CancellationToken cancellation)
        {
            var archivePath = uploadContainer.ArchivePath;
            var bytesUploaded = new Common.DraftInt64();

            // The counter starts at 1 and grows only in the catch, and a successful try returns
            // from inside. With MaxFtpUploadTrys = 3, tries run at 1, 2 and 3; after the third
            // failure the counter is 4, which is greater than 3, so the exception is rethrown.
            for (var remainingTrys = 1; remainingTrys <= settings.MaxFtpUploadTrys;)
            {
                cancellation.ThrowIfCancellationRequested();
                var handler = CreateProgressDelegate(uploadContainer, bytesUploaded);

                // A failed Connect is only logged inside CreateUploader and does not throw, so a
                // connection failure can only end the try once UploadSegment runs.
                using (var uploader = CreateUploader(uploadContainer.UserName, uploadContainer.Password, uploadContainer.UploadUri))
                {
                    // From the second try on, the next transfer is asked to restart where the
                    // earlier one stopped rather than from the beginning.
                    uploader.RestartNext = remainingTrys > 1;

                    try
                    {
                        UploadSegment(uploader, uploadContainer, handler, cancellation);
                        return bytesUploaded.Value;
                    }
                    catch (Exception)
                    {
                        remainingTrys += 1;
                        // The reset stops a failed try's partial count from being reported by a
                        // later successful try.
                        bytesUploaded.Reset();
                        if (remainingTrys <= settings.MaxFtpUploadTrys)
                        {
                            Log.Warning($"Failed to upload {archivePath.FullPath} to {uploadContainer.UploadUri.LocalPath}, retry attempts still available.");
                        }
                        else
                        {
                            Log.Warning($"Failed to upload {archivePath.FullPath} to {uploadContainer.UploadUri.LocalPath}, no more retries available.");
                            throw;
                        }

                        // Cancellation inside UploadSegment also lands in this catch and counts as
                        // a try. The next pass then throws at the cancellation check outside the
                        // try, so cancellation still ends the loop.
                        uploader.Disconnect();
                        uploader.Dispose();
                    }
                }
            }

            // Reached only when the loop body never runs, that is, when MaxFtpUploadTrys is below
            // 1.
            return bytesUploaded.Value;
        }

        private ChilkatProgressDelegate CreateProgressDelegate(UploadContainer uploadContainer,
                                                               Common.DraftInt64 bytesUploaded)
        {
            // The lambda captures the shared counter, so the last reported byte count is what
            // AttemptToUploadSegment returns.
            return progress =>
            {
                bytesUploaded.Set(progress.BytesUploaded);
                UploadContainerWriteProgress?.Invoke(uploadContainer, progress.BytesUploaded);
            };
        }

        /// <summary>
        /// Host and port come from the URI, and its path becomes the remote working directory.
        /// </summary>
        private Ftp2 CreateUploader(string userName, string password, Uri uploadDirectory)
        {
            var ftpClient = new Ftp2
            {
                Username = userName,
                Password = password,
                Hostname = uploadDirectory.Host,
                Port = uploadDirectory.Port,
                LargeFileMeasures = true
            };
            if (ftpClient.Connect())
            {
                // The result of CreateRemoteDir is ignored, so a directory that already exists
                // does not stop the change into it.
                ftpClient.CreateRemoteDir(uploadDirectory.LocalPath);
                ftpClient.ChangeRemoteDir(uploadDirectory.LocalPath);
                Log.Info($" Connected to FTP {uploadDirectory.AbsoluteUri}, user:{userName}");
            }
            else
            {
                Log.Error($"FTP Connection failed with error: {ftpClient.LastErrorText}, user:{userName}");
                Log.Error($"FTP Connection connect fail reason: {Convert.ToString(ftpClient.ConnectFailReason)}");
            }

            return ftpClient;
        }

        private void DeleteArchive(FilePath archivePath)
        {
            archivePath.Delete();
        }

        private void UploadSegment(Ftp2 ftpClient, UploadContainer input, ChilkatProgressDelegate handler, CancellationToken cancellation)
        {
            var archivePath = input.ArchivePath;

            cancellation.ThrowIfCancellationRequested();
            // The local file sent is the source file when one is named; otherwise it is the
            // archive itself.
            var fileName = !string.IsNullOrWhiteSpace(input.SourceFilePath) ? input.SourceFilePath : archivePath.FullPath;

            // For example, a source of "phone.UFDR" lowercases to ".ufdr" and is stored remotely
            // as DEFAULT.ZIP. Any other file keeps the archive's file name, even when the bytes
            // come from the source file.
            var remoteFileName = PathUtils.GetExtension(fileName)?.ToLower() == ".ufdr" ? "DEFAULT.ZIP" : archivePath.FileName;

            Log.Info($"Uploading {fileName} to file {remoteFileName}");
            var task = ftpClient.PutFileAsync(fileName, remoteFileName);
            Log.Info($"called PutFileAsync with  source= {fileName}, destination: {remoteFileName}");
            // This checks only whether the asynchronous task could be created; the transfer's own
            // outcome is checked after polling ends.
            if (!task.LastMethodSuccess)
            {
                Log.Error($"Failed to start upload on file {archivePath.FullPath}, error: {ftpClient.LastErrorXml}");
                throw new Exception(ftpClient.LastErrorXml.ParseError());
            }

            // CreateProgressDelegate never returns null, so when called from
            // AttemptToUploadSegment the progress log is always kept.
            task.KeepProgressLog = handler != null;
            task.Run();

            var progressTracker = new ChilkatTaskExtensions.UploadProgressTracker(handler);
            while (!task.Finished)
            {
                if (cancellation.IsCancellationRequested)
                {
                    // Cancelling the Chilkat task stops the transfer before the next line throws
                    // OperationCanceledException.
                    task.Cancel();
                }

                cancellation.ThrowIfCancellationRequested();

                // Entries are drained oldest first: index 0 is read, then removed, until the log
                // is empty.
                while (task.KeepProgressLog && task.ProgressLogSize >= 1)
                {
                    var name = task.ProgressInfoName(0);
                    var value = task.ProgressInfoValue(0);
                    Log.Trace($"name: {name}, value: {value}");
                    switch (name)
                    {
                        case "SendByteCount":
                            // long.Parse throws on a non-numeric value, which fails the current
                            // try.
                            progressTracker.SendByteCount = long.Parse(value);
                            break;
                        case "SendBytesPerSec":
                            progressTracker.SendBytesPerSec = long.Parse(value);
                            break;
                    }

                    task.RemoveProgressInfo(0);
                }
                System.Threading.Thread.Sleep(100);
            }

            // A finished task with a false result counts as a failed upload. The FtpException
            // thrown here is caught by the retry loop in AttemptToUploadSegment.
            if (!task.GetResultBool())
            {
                task.Cancel();
                Log.Error($"Error while uploading file {archivePath.FullPath}, error: {ftpClient.LastErrorXml}");
                throw new FtpException($"Failed to completed upload, details: {ftpClient.LastErrorXml.ParseError()}");
            }
        }
    }
}
