using System;
using System.IO;
using DiscUtils;
using VELMELIA.GenUtils.Util;
using VELMELIA.Logging;
using IXVARO.Dps.Archive;
using IXVARO.Dps.ContainerProgress;
using FileSystemInfo = DiscUtils.FileSystemInfo;

namespace IXVARO.Dps.ForensicImage
{
    /// <summary>
    /// Shared base of the forensic image expanders: once an image's file system is open, every file
    /// on it becomes a child document, located by volume and path, and an extraction walks the
    /// same path back. Images are always read from disk, never from a buffer.
    /// </summary>
    public abstract class ForensicImageExpanderBase : ArchiveExpanderBase, IDisposable
    {
        protected string ForensicImageOpenFailureMessage => $"Failed to open forensic image ({ExpanderType})";

        /// <summary>
        /// The served DiscUtils keeps each file system in its own assembly, and detection only
        /// knows the registered ones (ISO 9660 through this assembly's Iso9660FileSystemFactory).
        /// </summary>
        static ForensicImageExpanderBase()
        {
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Iso9660.CDReader).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Udf.UdfReader).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(ForensicImageExpanderBase).Assembly);
        }

        protected ForensicImageExpanderBase()
        {
            SupportsBufferedInput = false;
        }

        /// <summary>
        /// Opens the file system of the volume the point names, or the first one in the image.
        /// </summary>
        public abstract DiscFileSystem GetDiscFileSystemFromImage(string filename, UriPoint uriPoint);

        public DiscFileSystem GetDiscFileSystemFromImage(string filename, UriNavigator navigator)
        {
            return GetDiscFileSystemFromImage(filename, navigator.CurrentPoint);
        }

        public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator)
        {
            if (Cancelled)
                return;

            using (var fileSystem = GetDiscFileSystemFromImage(parentFileName, navigator.CurrentPoint))
            {
                ExtractFileViaFileSystem(fileSystem, navigator);
            }
        }

        /// <summary>
        /// The current point's locator is the file's path on the mounted file system. At the end
        /// point the file is written to the output file; otherwise it is handed to the expander of
        /// the next point, in memory when it is small enough and that expander takes buffers.
        /// </summary>
        public void ExtractFileViaFileSystem(DiscFileSystem fileSystem, UriNavigator navigator)
        {
            if (Cancelled)
                return;

            var point = navigator.CurrentPoint;
            var fileInfo = fileSystem.GetFileInfo(point.Locator);
            if (!fileInfo.Exists)
                throw new FileNotFoundException(FileNotFoundMessage, point.Locator);

            if (navigator.IsEndPoint)
            {
                point.Created = fileInfo.CreationTimeUtc;
                point.LastMod = fileInfo.LastWriteTimeUtc;
                point.LastAccessed = fileInfo.LastAccessTimeUtc;
                point.DateSource = DocDateSource.Forensic_Image;
                CopyToFile(fileInfo, navigator.OutputFile);
                return;
            }

            navigator.CurrentPointIndex++;
            var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);
            if (ExtractionRequired(fileInfo.Length) || !subExpander.SupportsBufferedInput)
            {
                var tempFile = Path.Combine(TempDirectory, GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                CopyToFile(fileInfo, tempFile);
                navigator.CurrentPoint.TempFile = tempFile;
                subExpander.ExtractFile(tempFile, null, navigator);
            }
            else
            {
                subExpander.ExtractFile(navigator.PreviousPoint.CompositeName, ReadAll(fileInfo), navigator);
            }
            subExpander.DisposeIfDisposable();
        }

        /// <summary>
        /// Lists every file of the file system (all folders) as a child of the parent and runs the
        /// enabled sub-processes on each. Offsets count the files from 1 across all file systems
        /// of one image, so a restart resumes at StartAtOffset. Returns true when cancelled, which
        /// ends the expansion of the image.
        /// </summary>
        protected bool ExpandAllUsingFileSystem(DpsDocument parent, DiscFileSystem fileSystem, VolumeInfo volume)
        {
            parent.AppliedProcesses |= SubProcessFlags.Expand;
            SetDiscFileSystemOptions(fileSystem);
            var volumeName = volume?.Identity ?? string.Empty;
            var sizeProgress = parent.ContainerProgress as ContainerSizeProgress;

            foreach (var path in fileSystem.GetFiles(string.Empty, "*.*", SearchOption.AllDirectories))
            {
                if (Cancelled)
                    return true;

                CurrentOffset++;
                if (CurrentOffset < StartAtOffset)
                {
                    OnPulse(null);
                    continue;
                }

                var fileInfo = fileSystem.GetFileInfo(path);
                var doc = parent.NewForensicImageItemEntry(path, fileInfo.Length, fileInfo.Length,
                    fileInfo.CreationTimeUtc, fileInfo.LastWriteTimeUtc, fileInfo.LastAccessTimeUtc, volumeName, CurrentOffset);
                DocumentExpanded(doc);

                if (ListingSubProcesses != SubProcessFlags.None)
                {
                    try
                    {
                        byte[] buffer = null;
                        if (ExtractionRequired(doc))
                        {
                            doc.TempFile = Path.Combine(GenerateUniqueTemp(), GenerateUniqueFileName(doc.FileTitle));
                            CopyToFile(fileInfo, doc.TempFile);
                        }
                        else
                        {
                            buffer = ReadAll(fileInfo);
                        }
                        SubProcessArchiveEntry(doc, buffer);
                    }
                    catch (Exception ex)
                    {
                        doc.Exceptions.Add(new ListingException(ExpanderType, "Error extracting file from forensic image", ex));
                        Log.Error($"Error extracting file! Parent:{parent.FullPath}  Index:{CurrentOffset}  File:{path}{Environment.NewLine}{ex.ToLogMessage()}");
                    }
                }

                if (sizeProgress != null)
                    sizeProgress.TotalSizeCompleted += fileInfo.Length;
            }
            return false;
        }

        /// <summary>
        /// Hidden and system files are evidence too, so a file system that hides them by default
        /// is told to show them.
        /// </summary>
        protected static void SetDiscFileSystemOptions(DiscFileSystem fileSystem)
        {
            if (fileSystem is DiscUtils.Ntfs.NtfsFileSystem ntfs)
            {
                ntfs.NtfsOptions.HideHiddenFiles = false;
                ntfs.NtfsOptions.HideSystemFiles = false;
            }
        }

        protected static long TotalFileSizeOnVolumes(LogicalVolumeInfo[] logicalVolumes)
        {
            long total = 0;
            foreach (var logicalVolume in logicalVolumes)
            {
                if (logicalVolume.Status == LogicalVolumeStatus.Failed)
                    continue;
                foreach (var fileSystemInfo in FileSystemManager.DetectFileSystems(logicalVolume))
                {
                    using (var fileSystem = fileSystemInfo.Open(logicalVolume))
                    {
                        SetDiscFileSystemOptions(fileSystem);
                        total += TotalFileSizeInDirectory(fileSystem.Root);
                    }
                }
            }
            return total;
        }

        protected static long TotalFileSizeOnFileSystems(FileSystemInfo[] fileSystems, Stream stream)
        {
            long total = 0;
            foreach (var fileSystemInfo in fileSystems)
            {
                using (var fileSystem = fileSystemInfo.Open(stream))
                {
                    SetDiscFileSystemOptions(fileSystem);
                    total += TotalFileSizeInDirectory(fileSystem.Root);
                }
            }
            return total;
        }

        protected static long TotalFileSizeInDirectory(DiscDirectoryInfo directory)
        {
            long total = 0;
            foreach (var file in directory.GetFiles())
                total += file.Length;
            foreach (var subDirectory in directory.GetDirectories())
                total += TotalFileSizeInDirectory(subDirectory);
            return total;
        }

        private static void CopyToFile(DiscFileInfo fileInfo, string outputFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            using (var input = fileInfo.OpenRead())
            using (var output = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
                input.CopyTo(output);
            }
        }

        private static byte[] ReadAll(DiscFileInfo fileInfo)
        {
            using (var input = fileInfo.OpenRead())
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
