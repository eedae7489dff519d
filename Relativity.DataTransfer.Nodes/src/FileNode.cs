using System;
using System.Linq;

namespace Relativity.DataTransfer.Nodes
{
    /// <inheritdoc cref="IFile" />
    /// <summary>
    /// File node.
    /// </summary>
    public class FileNode : Node, IFile
    {
        /// <inheritdoc />
        public DateTime Modified { get; }

        /// <inheritdoc />
        public string Extension { get; }

        /// <inheritdoc />
        public long Size { get; }

        /// <summary>
        /// Constructor for <see cref="FileNode"/>.
        /// </summary>
        /// <param name="name">Cannot contain directory separator character <see cref="PathConstants.DirectorySeparatorAsChar"/></param>
        /// <param name="parentNode"></param>
        /// <param name="modified"></param>
        /// <param name="size"></param>
        /// <exception cref="ArgumentException">Throws when name contains <see cref="PathConstants.DirectorySeparatorAsChar"/>.</exception>
        public FileNode(string name, INode parentNode, DateTime modified, long size) : base(name, parentNode)
        {
            // A null or empty name has already been rejected by the base constructor.
            ValidateName(name);
            Modified = modified;
            Size = size;
            // This must follow the base constructor, which sets Name. Examples: "a.tar.gz" gives
            // ".gz", "README" gives "", "name." gives "." and ".gitignore" gives ".gitignore".
            Extension = CalculateFileExtension();
        }

        private static void ValidateName(string name)
        {
            if (name.Contains(PathConstants.DirectorySeparatorAsChar))
            {
                throw new ArgumentException("name cannot contain directory separator character");
            }
        }

        /// <summary>
        /// Calculates file extension based on file name.
        /// </summary>
        /// <returns>File extension with the dot (ex. '.txt')</returns>
        private string CalculateFileExtension()
        {
            string[] splittedFileName = Name.Split(new[] { '.' });
            return splittedFileName.Length <= 1 ? string.Empty : "." + splittedFileName.LastOrDefault();
        }
    }
}
