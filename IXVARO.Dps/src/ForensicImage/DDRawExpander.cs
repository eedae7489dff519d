/*
 * Expands a raw forensic image, which may be split into numbered segment files, into the file
 * systems it contains. ExpandAll builds a volume manager over the image and takes one of two
 * paths. If it finds logical volumes, it detects and opens each volume's file systems. Otherwise
 * it searches the whole segment stream as one disk. Either way it first sets size-based progress
 * and then passes each opened file system to the base class's ExpandAllUsingFileSystem. Segments
 * named .001, .002 and so on are chained, in number order, into one MultiStream.
 * GetDiscFileSystemFromImage opens a single file system for a locator: the named volume if there
 * is one, otherwise the first file system in the image.
 */
using DiscUtils;

using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;

using IXVARO.Dps.ContainerProgress;

using System;
using System.Linq;

namespace IXVARO.Dps.ForensicImage
{
    public class DDRawExpander : ForensicImageExpanderBase
    {
        public override Expanders ExpanderType
        {
            get { return Expanders.RawForensicImageExpander; }
        }

        /// <summary>
        /// Volumes that fail or have no file system are logged, added to parent.Exceptions and
        /// skipped, and the loop moves on. Any exception thrown along the way ends the expansion
        /// and is recorded as a ParseException instead of propagating.
        /// </summary>
        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            try
            {
                LogicalVolumeInfo[] logicalVolumes = GetVolumeManagerFromSegments(parent.WorkingFile).GetLogicalVolumes();

                if (logicalVolumes.Length > 0)
                {
                    // Progress is created once, before any volume is expanded, from the document
                    // size and the total file size that TotalFileSizeOnVolumes reports for all
                    // logical volumes.
                    parent.ContainerProgress = new ContainerSizeProgress(parent.Size, TotalFileSizeOnVolumes(logicalVolumes));
                    foreach (LogicalVolumeInfo logicalVolume in logicalVolumes)
                    {
                        if (logicalVolume.Status == LogicalVolumeStatus.Failed)
                        {
                            string message = "Logical Volume Failure: Volume is wholely, or partly, inaccessible: " + logicalVolume.Identity + ", " + parent.FullPath;
                            parent.Exceptions.Add(new ListingException(ExpanderType, message));
                            Log.Error(message);
                            continue;
                        }

                        FileSystemInfo[] fileSystems = FileSystemManager.DetectFileSystems(logicalVolume);

                        if (fileSystems.Length == 0)
                        {
                            string message = "Logical Volume Failure: Unknown file system on volume or file system not found: " + logicalVolume.Identity + ", " + parent.FullPath;
                            parent.Exceptions.Add(new ListingException(ExpanderType, message));
                            Log.Error(message);
                            continue;
                        }

                        // One volume can hold several detected file systems. Each is opened in
                        // turn and disposed as soon as its expansion returns.
                        foreach (FileSystemInfo fileSystemInfo in fileSystems)
                        {
                            using (DiscFileSystem discFileSystem = fileSystemInfo.Open(logicalVolume))
                            {
                                ExpandAllUsingFileSystem(parent, discFileSystem, logicalVolume);
                            }
                        }

                    }
                }
                else
                {
                    // With no logical volumes, the concatenated segments are read as one stream
                    // and searched for a file system directly. The stream stays open until every
                    // file system on it has been expanded.
                    using (var stream = GetStreamFromSegments(parent.WorkingFile))
                    {
                        FileSystemInfo[] fileSystems = FileSystemManager.DetectFileSystems(stream);
                        // A miss is recorded but does not return early. Progress is still set, and
                        // the loop over the empty array does nothing.
                        if (fileSystems.Length == 0)
                        {
                            string message = "Unknown file system or file system not found: " + parent.FullPath;
                            parent.Exceptions.Add(new ListingException(ExpanderType, message));
                            Log.Error(message);
                        }
                        parent.ContainerProgress = new ContainerSizeProgress(parent.Size, TotalFileSizeOnFileSystems(fileSystems, stream));
                        foreach (FileSystemInfo fileSystemInfo in fileSystems)
                        {
                            using (DiscFileSystem discFileSystem = fileSystemInfo.Open(stream))
                            {
                                // A null volume is passed because these file systems sit directly
                                // on the raw stream rather than on a logical volume.
                                ExpandAllUsingFileSystem(parent, discFileSystem, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                parent.Exceptions.Add(new ParseException(IXVARO.FileIdentification.FileCategory.RawForensicImage, SubProcessFlags.Expand, ForensicImageOpenFailureMessage, ex));
            }
        }

        /// <summary>
        /// Opens only the first detected file system, either on the volume named by the locator or
        /// on the whole segment stream. If detection finds nothing, indexing the empty array
        /// throws. The options are applied before the file system is returned to the caller.
        /// </summary>
        public override DiscFileSystem GetDiscFileSystemFromImage(string filename, UriPoint uriPoint)
        {
            DiscFileSystem fileSystem;

            // check if vol info is given - if so, attempt to only open that file system in the container
            VolumeInfo volInfo = GetVolumeManagerFromSegments(filename).GetVolume(uriPoint.LocatorVolumeName);

            // only one file system allowed by discUtils
            if (volInfo != null)
            {
                var volFsInfo = FileSystemManager.DetectFileSystems(volInfo);
                fileSystem = volFsInfo[0].Open(volInfo);
            }
            // if given no vol info, get the first fs in the image
            else
            {
                // The stream stays open because the returned file system reads from it.
                var fileStream = GetStreamFromSegments(filename);
                {
                    var imageFs = FileSystemManager.DetectFileSystems(fileStream);

                    fileSystem = imageFs[0].Open(fileStream);
                }
            }

            SetDiscFileSystemOptions(fileSystem);

            return fileSystem;
        }


        /// <summary>
        /// A multi-segment image is handed to the volume manager as one MultiStream, so volumes can
        /// span segment boundaries. A single file is opened read-only as a RAW virtual disk and
        /// added to the manager created on the first line. The multi-segment branch replaces that
        /// manager.
        /// </summary>
        private static VolumeManager GetVolumeManagerFromSegments(string imageFilename)
        {
            VolumeManager volMgr = new VolumeManager();
            // A count above one means the name ends in .001 and at least the next numbered segment
            // exists beside it.
            if (GetSegmentNames(imageFilename).Count() > 1)
                volMgr = new VolumeManager(GetStreamFromSegments(imageFilename));
            else
            {
                VirtualDisk imageFile = VirtualDisk.OpenDisk(imageFilename, "RAW", System.IO.FileAccess.Read, "", "");
                volMgr.AddDisk(imageFile);
            }

            return volMgr;
        }


        /// <summary>
        /// Only an extension exactly equal to ".001" starts a segment chain, so any other name is
        /// treated as a single-file image.
        /// </summary>
        protected static bool IsValidFirstSegmentName(string segmentName)
        {
            return segmentName.GetFileExtensionSafe() == ".001";
        }

        /// <summary>
        /// The starting name is always first in the list. Further names are added only when the
        /// start is a .001 file, and the chain stops at the first number with no file on disk.
        /// Example: img.001, img.002 and img.003 exist but img.004 does not, so three names are
        /// returned. Starting from img.002 returns only img.002.
        /// </summary>
        protected static System.Collections.Generic.IEnumerable<string> GetSegmentNames(string startingSegmentName)
        {
            System.Collections.Generic.List<string> segmentNames = new System.Collections.Generic.List<string>();

            segmentNames.Add(startingSegmentName);
            if (IsValidFirstSegmentName(startingSegmentName))
            {
                string currentSegmentName = GetNextSegmentName(startingSegmentName);
                while (System.IO.File.Exists(currentSegmentName))
                {
                    segmentNames.Add(currentSegmentName);
                    currentSegmentName = GetNextSegmentName(currentSegmentName);
                }

            }

            return segmentNames;
        }


        protected static string GetNextSegmentName(string previousSegmentName)
        {
            // Parses the extension digits after the dot and adds one; a non-numeric extension
            // makes Convert.ToInt32 throw.
            var segmentNumber = Convert.ToInt32(previousSegmentName.GetFileExtensionSafe().Substring(1)) + 1;
            // Numbers up to 999 are padded to three digits, larger ones to four. Example:
            // "img.009" becomes "img.010", and "img.999" becomes "img.1000".
            var newSegExtension = segmentNumber.ToString(segmentNumber <= 999 ? "000" : "0000");
            return previousSegmentName.StripExtension() + "." + newSegExtension;
        }

        /// <summary>
        /// Opens every segment for reading and appends them in chain order, so the MultiStream
        /// presents them as one contiguous image. The caller owns the returned stream.
        /// </summary>
        protected static MultiStream GetStreamFromSegments(string startingSegmentName)
        {
            var imageStream = new MultiStream();
            foreach (var segmentName in GetSegmentNames(startingSegmentName))
                imageStream.AddStream(FileExtensions.OpenRead(segmentName, null, 8096));

            return imageStream;
        }
    }
}
