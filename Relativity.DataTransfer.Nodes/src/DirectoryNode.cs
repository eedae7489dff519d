using System;
using System.Linq;
using Relativity.DataTransfer.Nodes.Internal;
using Relativity.DataTransfer.Nodes.Internal.Helpers;

namespace Relativity.DataTransfer.Nodes
{
    /// <inheritdoc cref="IDirectory" />
    /// <summary>
    /// Represents a file system directory.
    /// </summary>
    public class DirectoryNode : Node, IDirectory
    {
        /// <inheritdoc />
        public DateTime Modified { get; }

        /// <summary>
        /// Null until the matching setter is called. The setters accept any value, including
        /// negative ones, and can be called again.
        /// </summary>
        public long? TotalSize { get; private set; }
        public long? TotalFiles { get; private set; }
        public long? TotalFolders { get; private set; }

        /// <summary>
        /// Creates an instance of DirectoryNode class.
        /// </summary>
        /// <param name="name">Cannot contain <see cref="PathConstants.DirectorySeparatorAsChar"/></param>
        /// <param name="parentNode"></param>
        /// <param name="modified">Directory modification date</param>
        /// <exception cref="ArgumentException">Throws when name contains <see cref="PathConstants.DirectorySeparatorAsChar"/>.</exception>
        public DirectoryNode(string name, INode parentNode, DateTime modified) : base(name, parentNode)
        {
            // This runs after the base constructor, so a null or empty name has already been
            // rejected there with ArgumentException before Contains is reached.
            ValidateName(name);
            Modified = modified;
        }

        public void SetTotalSize(long totalSize)
        {
            TotalSize = totalSize;
        }

        public void SetTotalFiles(long totalFiles)
        {
            TotalFiles = totalFiles;
        }

        public void SetTotalFolders(long totalFolders)
        {
            TotalFolders = totalFolders;
        }

        private static void ValidateName(string name)
        {
            if (name.Contains(PathConstants.DirectorySeparatorAsChar))
            {
                throw new ArgumentException("name cannot contain directory separator character");
            }
        }
    }
}
