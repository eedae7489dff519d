using System;
using System.Text;
using Relativity.DataTransfer.Nodes.Internal.Helpers;

namespace Relativity.DataTransfer.Nodes
{
    public static class DirectoryNodeExtensions
    {
        /// <summary>
        /// Adds relative path to the existing directory node.
        /// Allocates directories with names from relative path.
        /// </summary>
        /// <param name="parentNode">The directory node to which the relative path will be added.</param>
        /// <param name="relativePath">The path to add to the directory node.</param>
        /// <returns>File node that is last node obtained from the relative path.</returns>
        public static IFile AddRelativePathToDirectory(this IDirectory parentNode, string relativePath)
        {
            // Nodes hold only a parent link, so the given directory is not changed. Each segment
            // becomes a new DirectoryNode below the previous one. Example: "a\b\c.txt" gives
            // directories a and b and the file c.txt.
            var stringBuilder = new StringBuilder(relativePath);
            IFile result = null;

            while (result == null)
            {
                string nodeName = stringBuilder.CutOffBy(PathConstants.DirectorySeparatorAsChar);

                if (stringBuilder.Length > 0)
                {
                    parentNode = new DirectoryNode(nodeName, parentNode, DateTime.Now);
                }
                else
                {
                    // The last segment is always the file. Its size is -1 and every node gets the
                    // current time; nothing is read from disk.
                    result = new FileNode(nodeName, parentNode, DateTime.Now, -1);
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates the relative path for a given file.
        /// </summary>
        /// <param name="rootDirectory">The directory node that is supposed to be the upper boundary to which path will be build.</param>
        /// <param name="file">File to build path to.</param>
        /// <returns>The relative path from the rootDirectory node to the given file</returns>
        public static string GetRelativePath(this IDirectory rootDirectory, IFile file)
        {
            string filePath = file.AbsolutePath;
            string rootDirectoryPath = rootDirectory.AbsolutePath;
            // Ordinal match anywhere in the file path. If the root path is absent, the whole file
            // path is kept. Example: root "C:\data" and file "C:\data\x\y.txt" give "x\y.txt".
            int indexOfRootDirectoryInPath = filePath.IndexOf(rootDirectoryPath, StringComparison.Ordinal);
            string relativePath = indexOfRootDirectoryInPath < 0 ? filePath : filePath.Remove(indexOfRootDirectoryInPath, rootDirectoryPath.Length);

            return relativePath.TrimStart(PathConstants.DirectorySeparatorAsChar);
        }
    }
}
