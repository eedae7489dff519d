/*
 * Registers the L01 file system with DiscUtils' VFS discovery. Detect reports it only for EWF
 * streams whose media type is logical, and Open builds an L01FileSystem from such a stream.
 */
using System.IO;
using DiscUtils;
using DiscUtils.Vfs;
using VELMELIA.Logging;
using FileSystemInfo = DiscUtils.FileSystemInfo;

namespace IXVARO.Dps.ForensicImage.L01FileSystem
{
    [VfsFileSystemFactory]
    internal class L01FileSystemFactory : VfsFileSystemFactory
    {
        #region Public Methods and Operators

        public FileSystemInfo[] GetFileSystemInfo()
        {
            FileSystemInfo fsInfo = new VfsFileSystemInfo(
                "L01Fs", "L01 File System", Open);
            return new[] { fsInfo };
        }

        public override FileSystemInfo[] Detect(Stream stream, VolumeInfo volumeInfo)
        {
            if (L01FileSystem.Detect(stream))
            {
                return new[] { new VfsFileSystemInfo("L01Fs", "L01 File System", Open) };
            }

            // An empty array tells the caller that this factory does not recognise the stream.
            return new FileSystemInfo[0];
        }

        public DiscFileSystem Open(Stream stream, VolumeInfo volInfo,
            FileSystemParameters parameters)
        {
            // The cast relies on Detect having matched an EWFStream; any other stream throws
            // InvalidCastException here.
            return new L01FileSystem((EWFStream)stream);
        }

        #endregion
    }
}
