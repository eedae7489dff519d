/*
 * Expands EnCase evidence sets (.E01, and .L01 logical evidence files) through an EWFStream that
 * reads across all of the set's segment files. ExpandAll first sizes progress on a background
 * task, pulsing while it waits, and then opens its own stream and walks the logical volumes. When
 * no volume yields a file system, it falls back to detecting one across the whole stream, using
 * the L01 factory for logical media, and last of all to opening NTFS directly.
 * InitializeContainerProgress follows the same detection order on a separate stream, only to set
 * ContainerProgress. GetDiscFileSystemFromImage keeps its stream in _ewfStream so the file system
 * it returns can go on reading; Dispose releases that stream.
 */
using DiscUtils;

using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;

using IXVARO.Dps.ContainerProgress;
using IXVARO.Dps.ForensicImage.L01FileSystem;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace IXVARO.Dps.ForensicImage
{
    public class E01EncaseExpander : ForensicImageExpanderBase
    {
        /// <summary>
        /// Backs the file system returned by GetDiscFileSystemFromImage. It has to stay open while
        /// that file system is in use and is disposed together with this expander.
        /// </summary>
        private EWFStream _ewfStream;

        /// <summary>
        /// Registering the L01 factory once lets logical evidence files be detected as a file
        /// system alongside the built-in ones.
        /// </summary>
        static E01EncaseExpander()
        {
            FileSystemManager.RegisterFileSystems(new L01FileSystemFactory());
        }

        public override Expanders ExpanderType
        {
            get { return Expanders.E01EncaseExpander; }
        }

        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            try
            {
                // Resolves the names of all segment files that belong to the evidence set,
                // starting from the working file.
                string[] segments = EWF.Handle.Glob(parent.WorkingFile);

                // Progress sizing runs on a task while this thread calls OnPulse every 500 ms
                // until the task finishes.
                var initTask = Task.Factory.StartNew(() => InitializeContainerProgress(parent, segments));
                while (!initTask.Wait(500))
                {
                    OnPulse(null);
                }

                // A faulted task is flattened, logged as a warning and rethrown as an
                // ExtractionException. The outer catch then turns it into a ParseException on the
                // document.
                if (initTask.IsFaulted)
                {
                    var initTaskEx = initTask.Exception.Flatten();
                    Log.Warning("Error initializing container [" + parent.FullPath + "]. " + Environment.NewLine + initTaskEx.ToLogMessage());
                    throw new ExtractionException(initTaskEx.Message, initTaskEx);
                }

                // This stream is separate from the one used for progress sizing and is disposed
                // when expansion ends.
                using (EWFStream ewfStream = new EWFStream(segments))
                {
                    LogicalVolumeInfo[] logicalVolumes = new VolumeManager(ewfStream).GetLogicalVolumes();

                    // Counts the file systems detected across all volumes. Zero triggers the
                    // whole-stream fallbacks below.
                    int noFileSystems = 0;
                    foreach (LogicalVolumeInfo logicalVolume in logicalVolumes)
                    {
                        FileSystemInfo[] fileSystems = FileSystemManager.DetectFileSystems(logicalVolume);
                        noFileSystems += fileSystems.Length;

                        foreach (FileSystemInfo fileSystemInfo in fileSystems)
                        {
                            using (DiscFileSystem discFileSystem = fileSystemInfo.Open(logicalVolume))
                            {
                                // A true result ends the whole expansion at once, skipping any
                                // remaining file systems and volumes. The using blocks still
                                // dispose the file system and the stream.
                                if (ExpandAllUsingFileSystem(parent, discFileSystem, logicalVolume))
                                {
                                    return;
                                }
                            }
                        }
                    }

                    if (noFileSystems == 0)
                    {
                        // For logical media the L01 factory supplies the file system info, because
                        // autodetection is not relied on for these.
                        var fileSystems = ewfStream.IsL01Stream() ? new L01FileSystemFactory().GetFileSystemInfo() : FileSystemManager.DetectFileSystems(ewfStream);

                        if (fileSystems.Any())
                        {
                            foreach (FileSystemInfo fileSystemInfo in fileSystems)
                            {
                                using (DiscFileSystem discFileSystem = fileSystemInfo.Open(ewfStream))
                                {
                                    ExpandAllUsingFileSystem(parent, discFileSystem, null);
                                }
                            }
                        }
                        else
                        {
                            //////////////////////////////////////////////////////////////////
                            // The IsL01Stream check is for some L01s with NTFS that DiscUtils
                            // can't autodetect partition. Their detection regex ends in "^", 
                            // and it fails for L01s, so we try the "brute-force" NTFS detection here. 
                            // We require more than 5 known files before assuming a file system is present.
                            //////////////////////////////////////////////////////////////////
                            try
                            {
                                // Opens NTFS directly on the whole stream and counts files that
                                // the file system reports as existing. Expansion starts only when
                                // the sixth such file is found. With five or fewer, nothing is
                                // expanded.
                                DiscFileSystem fs = new DiscUtils.Ntfs.NtfsFileSystem(ewfStream);
                                DiscFileSystem filesystemToExpand = null;
                                int knownFileCount = 0;
                                foreach (var currFile in fs.GetFiles("", "*.*", System.IO.SearchOption.AllDirectories))
                                {
                                    if (fs.GetFileInfo(currFile).Exists)
                                    {
                                        knownFileCount++;
                                        if (knownFileCount > 5)
                                        {
                                            filesystemToExpand = fs;
                                            ExpandAllUsingFileSystem(parent, filesystemToExpand, null);
                                            break;
                                        }
                                    }
                                }
                                // When the threshold is not reached, a bare exception is thrown.
                                // The catch below replaces it with the "File system not found"
                                // message, and so does any failure to open NTFS.
                                if (filesystemToExpand == null)
                                    throw new Exception();
                            }
                            catch (Exception)
                            {
                                throw new Exception("File system not found, unable to process forensic image.");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure in the method ends here, both recorded on the document under the
                // EncaseImage category and logged as an error.
                parent.Exceptions.Add(new ParseException(IXVARO.FileIdentification.FileCategory.EncaseImage, SubProcessFlags.Expand, ForensicImageOpenFailureMessage, ex));
                Log.Error("Error processing forensic image: " + parent.FullPath + Environment.NewLine + ex.ToLogMessage());
            }
        }

        /// <summary>
        /// Returns the first file system on the named volume, or else the first one detected on the
        /// whole stream. The stream is kept in _ewfStream, replacing any earlier one. This may
        /// rename the input file on disk.
        /// </summary>
        public override DiscFileSystem GetDiscFileSystemFromImage(string filename, UriPoint uriPoint)
        {
            DiscFileSystem fileSystem = null;

            // .L01 files are very similar to .E01 files
            // For simplicity we just treat it as .E01 after renaming if needed
            string ext = System.IO.Path.GetExtension(filename);
            // A name whose extension is not .E01 or .L01 (compared case-insensitively via
            // ToUpper), or a name with no extension, is renamed on disk by appending ".E01".
            // Example: "evidence.bin" becomes "evidence.bin.E01".
            if (ext != null
                && !(System.IO.Path.HasExtension(filename)
                    && (ext.ToUpper() == ".E01"
                        || ext.ToUpper() == ".L01")))
            {
                if (System.IO.File.Exists(filename))
                {
                    // The += inside the call also updates the local filename, so the new name is
                    // the one globbed and stored in uriPoint.TempFile.
                    System.IO.File.Move(filename, filename += ".E01");
                    uriPoint.TempFile = filename;
                }
            }

            string[] segments = EWF.Handle.Glob(filename);
            _ewfStream = new EWFStream(segments);

            // check if vol info is given - if so, attempt to only open that file system in the container
            VolumeInfo volInfo = new VolumeManager(_ewfStream).GetVolume(uriPoint.LocatorVolumeName ?? string.Empty);

            // only one file system allowed by discUtils
            if (volInfo != null)
            {
                // Takes the first file system detected on the volume; an empty result makes the
                // indexing throw.
                fileSystem = FileSystemManager.DetectFileSystems(volInfo)[0].Open(volInfo);
            }
            // if given no vol info, get the first fs in the image
            else
            {
                FileSystemInfo[] imageFileSystems = _ewfStream.IsL01Stream() ? new L01FileSystemFactory().GetFileSystemInfo() : FileSystemManager.DetectFileSystems(_ewfStream);

                // Unlike the volume branch, finding nothing leaves fileSystem null rather than
                // indexing an empty array.
                if (imageFileSystems.Any())
                {
                    fileSystem = imageFileSystems[0].Open(_ewfStream);
                }
            }

            SetDiscFileSystemOptions(fileSystem);

            return fileSystem;
        }

        /// <summary>
        /// Releases the stream kept for the returned file system, so that file system cannot be
        /// read after this expander is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _ewfStream != null)
            {
                _ewfStream.Dispose();
                _ewfStream = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on the task started by ExpandAll, using its own stream that is disposed before
        /// expansion opens another. Each branch sets ContainerProgress from a different total: the
        /// file sizes across volumes, across the whole-stream file systems, or under the NTFS root.
        /// If none applies, ContainerProgress is left unset. Exceptions are logged as warnings and
        /// not rethrown.
        /// </summary>
        private void InitializeContainerProgress(DpsDocument parent, string[] segments)
        {
            try
            {
                using (EWFStream ewfStream = new EWFStream(segments))
                {
                    LogicalVolumeInfo[] logicalVolumes = new VolumeManager(ewfStream).GetLogicalVolumes();

                    int noFileSystems = 0;
                    foreach (LogicalVolumeInfo logicalVolume in logicalVolumes)
                    {
                        FileSystemInfo[] fileSystems = FileSystemManager.DetectFileSystems(logicalVolume);
                        noFileSystems += fileSystems.Length;
                    }

                    // The choice depends on how many file systems are detected, not on how many
                    // volumes there are, so volumes without a file system fall through to
                    // whole-stream detection.
                    if (noFileSystems > 0)
                    {
                        parent.ContainerProgress = new ContainerSizeProgress(parent.Size, TotalFileSizeOnVolumes(logicalVolumes));
                    }
                    else
                    {
                        var fileSystems = ewfStream.IsL01Stream() ? new L01FileSystemFactory().GetFileSystemInfo() : FileSystemManager.DetectFileSystems(ewfStream);

                        if (fileSystems.Any())
                        {
                            parent.ContainerProgress = new ContainerSizeProgress(parent.Size, TotalFileSizeOnFileSystems(fileSystems, ewfStream));
                        }
                        else
                        {
                            //////////////////////////////////////////////////////////////////
                            // The IsL01Stream check is for some L01s with NTFS that DiscUtils
                            // can't autodetect partition. Their detection regex ends in "^", 
                            // and it fails for L01s, so we try the "brute-force" NTFS detection here. 
                            // We require more than 5 known files before assuming a file system is present.
                            //////////////////////////////////////////////////////////////////
                            DiscFileSystem fs = new DiscUtils.Ntfs.NtfsFileSystem(ewfStream);
                            SetDiscFileSystemOptions(fs);

                            int knownFileCount = 0;
                            foreach (var currFile in fs.GetFiles("", "*.*", System.IO.SearchOption.AllDirectories))
                            {
                                if (fs.GetFileInfo(currFile).Exists)
                                {
                                    knownFileCount++;
                                    if (knownFileCount > 5)
                                    {
                                        DiscFileSystem filesystemToExpand = fs;
                                        // Progress is sized from the file sizes under the NTFS
                                        // root directory once more than five existing files have
                                        // been seen.
                                        parent.ContainerProgress = new ContainerSizeProgress(parent.Size, TotalFileSizeInDirectory(filesystemToExpand.Root));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Warning($"Issue in [{nameof(E01EncaseExpander)}.{nameof(InitializeContainerProgress)}, DpsDocument parent is: {parent?.FullPath}: {Environment.NewLine}" + ex.ToLogMessage());
            }
        }
    }
}
