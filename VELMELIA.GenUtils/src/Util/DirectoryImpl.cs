/*
 * Thin instance wrapper over System.IO.Directory, so directory operations can be called through
 * IDirectory.
 */
using System.IO;

namespace VELMELIA.GenUtils.Util
{
    public class DirectoryImpl : IDirectory
    {
        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
        }

        public void DeleteRecursive(string directory)
        {
            // Passing true removes all files and subdirectories, not just an empty directory.
            Directory.Delete(directory, true);
        }

        public bool Exists(string directory)
        {
            return Directory.Exists(directory);
        }

        public void MarkAsHidden(string directory)
        {
            var directoryInfo = new DirectoryInfo(directory);

            if (!directoryInfo.Attributes.HasFlag(FileAttributes.Hidden))
            {
                // ORs in the flag so the directory's other attributes are kept.
                directoryInfo.Attributes |= FileAttributes.Hidden;
            }
        }
    }
}
