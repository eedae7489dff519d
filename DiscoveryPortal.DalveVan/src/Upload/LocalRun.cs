/*
 * Handles each container by recording the directory of its archive and, when the source file
 * exists, the directory of that file. Once the manifest archive has been seen and both directories
 * are known, the manifest is copied into the input directory. A Slack or UFDR engine then starts
 * as a separate process, and LocalRun does not wait for it to exit. State carries across Write
 * calls, so the engine can start on a later container than the one holding the manifest. Errors
 * are logged rather than thrown, and the complete event is raised on every path out of Write.
 */
using DiscoveryPortal.Common;
using VELMELIA.Communicator;
using VELMELIA.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace DiscoveryPortal.DalveVan.Upload
{
    /// <summary>
    /// Performs review processing on the local machine.
    /// </summary>
    internal sealed class LocalRun : IContainerWriter
    {
        public event UploadContainerWriteCompleteDelegate UploadContainerWriteComplete;
        public event UploadContainerWriteProgressDelegate UploadContainerWriteProgress;
        public event UploadContainerWriteStartDelegate UploadContainerWriteStart;

        private readonly CancellationToken cancellationToken;
        private readonly ReviewSettings settings;
        private UploadSettings uploadSettings;
        private string processTempDirectory;
        private string inputDir;
        /// <summary>
        /// Set when the manifest container is seen and cleared once the engine is started, so a
        /// later container with a source directory does not start it again.
        /// </summary>
        private bool manifestCopied = false;
        private const string exportManifestFileNameArchive = "export.manifest.zip";

        public LocalRun(ReviewSettings settings, UploadSettings uploadSettings, CancellationToken cancellationToken)
        {
            this.settings = settings;
            this.cancellationToken = cancellationToken;
            this.uploadSettings = uploadSettings;
        }

        public async Task Write(UploadContainer input)
        {
            // This flag only turns false when an engine fails to start. Containers that do not
            // start an engine therefore report their full CompressedBytes.
            var bytesWritten = true;

            try
            {
                UploadContainerWriteStart?.Invoke(input);

                // Overwritten on every call, so the manifest is copied from the directory of the
                // most recent container's archive.
                processTempDirectory = PathUtils.GetDirectory(input.ArchivePath.FullPath).OriginalPath;
                // The match ignores case, so "EXPORT.MANIFEST.JSON.ZIP" also counts as the
                // manifest.
                if (PathUtils.GetFileName(input.ArchivePath.FullPath).Equals("export.manifest.json.zip", StringComparison.OrdinalIgnoreCase))
                {
                    manifestCopied = true;
                }

                // When this container's source file is missing, inputDir keeps the value set by an
                // earlier container.
                if (FileUtils.Exists(input.SourceFilePath))
                {
                    inputDir = PathUtils.GetDirectory(input.SourceFilePath).FullPath;
                }

                if (!string.IsNullOrWhiteSpace(inputDir) && !string.IsNullOrWhiteSpace(processTempDirectory) && manifestCopied)
                {
                    // A failed copy is only logged, and the engine is still started.
                    CopySettingsFiles();

                    var tempPath = new DirectoryPath(settings.TempDataPath);
                    // Returning here skips the reset of manifestCopied, so the next container
                    // tries to start the engine again.
                    if (!tempPath.Exists)
                    {
                        Log.Error($"{tempPath} is an invalid TempDataPath");
                        UploadContainerWriteComplete?.Invoke(input, 0);
                        return;
                    }

                    // A progress value of 0 marks that the engine is about to start.
                    UploadContainerWriteProgress?.Invoke(input, 0);

                    if (uploadSettings.ProjectType == UploadProjectType.AutoSlack)
                    {
                        bytesWritten = this.ProcessSlack();
                    }
                    else if (uploadSettings.ProjectType == UploadProjectType.AutoUfdr)
                    {
                        bytesWritten = this.ProcessUfdr();
                    }
                    else
                        Log.Error($"invalid project type {uploadSettings.ProjectType}");
                    manifestCopied = false;
                }

                UploadContainerWriteComplete?.Invoke(input, bytesWritten ? input.CompressedBytes : 0);
            }
            catch (Exception localException)
            {
                Log.Error($"Failed run local upload process:{localException.Message}");
                UploadContainerWriteComplete?.Invoke(input, 0);
            }
        }

        /// <summary>
        /// The engine gets three quoted arguments. With inputDir C:\in and TempDataPath C:\tmp,
        /// they are "C:\in" "C:\in\Status.json" "C:\tmp". The method returns true as soon as the
        /// process starts, and false if Start throws, for example when the engine path does not
        /// exist.
        /// </summary>
        private bool ProcessSlack()
        {
            try
            {
                string enginePath = settings.SlackEnginePath;

                string inputDir = this.inputDir;
                string tempPath = settings.TempDataPath;
                string StatusPath = this.inputDir + "\\Status.json";


                Process process = new Process();
                process.StartInfo.FileName = enginePath;
                process.StartInfo.Arguments = $"\"{inputDir}\" \"{StatusPath}\" \"{tempPath}\"";
                Log.Info($"Local Slack Executing: {enginePath} {process.StartInfo.Arguments}");
                process.Start();
                return true;
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to run slack engine:{exception.Message}");
                return false;
            }
        }
        /// <summary>
        /// Works like ProcessSlack, but starts the program at UfdrEnginePath.
        /// </summary>
        private bool ProcessUfdr()
        {
            try
            {
                string enginePath = settings.UfdrEnginePath;

                string inputDir = this.inputDir;
                string tempPath = settings.TempDataPath;
                string StatusPath = this.inputDir + "\\Status.json";


                Process process = new Process();
                process.StartInfo.FileName = enginePath;
                process.StartInfo.Arguments = $"\"{inputDir}\" \"{StatusPath}\" \"{tempPath}\"";
                Log.Info($"Local UFDR Executing: {enginePath} {process.StartInfo.Arguments}");
                process.Start();
                return true;
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to run ufdr engine:{exception.Message}");
                return false;
            }
        }

        /// <summary>
        /// The true argument lets the copy overwrite a manifest already in the input directory.
        /// </summary>
        private void CopySettingsFiles()
        {
            try
            {
                string source = PathUtils.Combine(processTempDirectory, "export.manifest.json.zip");
                string target = PathUtils.Combine(inputDir, "export.manifest.json.zip");
                Log.Info($"Copy Manifest: {source}->{target}");
                FileUtils.Copy(source, target, true);

            }
            catch (Exception exception)
            {
                Log.Error($"Local mode settings file copy failed: {exception.Message}");
            }
        }
    }
}
