using System;
using System.Text.RegularExpressions;
using Relativity.DataTransfer.Nodes.Resources;

namespace Relativity.DataTransfer.Nodes
{
    /// <summary>
    /// Represents a windows local drive node. Drive node is expected to be a child of <see cref="LocalRoot"/>.
    /// All nodes which are child ot <see cref="RemoteRoot"/> are remote.
    /// </summary>
    public sealed class LocalDrive : Node, IDrive
    {
        /// <summary>
        /// The parent is always LocalRoot.Instance. An empty name fails in the base constructor
        /// before the format check.
        /// </summary>
        public LocalDrive(string name) : base(name, LocalRoot.Instance)
        {
            ValidateName(name);
        }

        private static void ValidateName(string name)
        {
            // Accepts one letter and a colon with an optional trailing backslash, such as "C:" or
            // "c:\". "C:/" and "CD:" are rejected.
            if (!Regex.IsMatch(name, @"^[a-zA-Z]:(\\)?$"))
            {
                throw new ArgumentException("name must be of <letter:\\> or <letter:> format");
            }
        }

        /// <summary>
        /// Modified is the default DateTime and the totals are null; totals can only be set on
        /// DirectoryNode.
        /// </summary>
        public DateTime Modified => new DateTime();

        public long? TotalSize => null;
        public long? TotalFiles => null;
        public long? TotalFolders => null;

        public void SetTotalSize(long totalSize)
        {
            throw new NotSupportedException(ApplicationTexts.SetTotalSize_NotSupportedForDrive);
        }

        public void SetTotalFiles(long totalFiles)
        {
            throw new NotSupportedException(ApplicationTexts.SetTotalFiles_NotSupportedForDrive);
        }

        public void SetTotalFolders(long totalFolders)
        {
            throw new NotSupportedException(ApplicationTexts.SetTotalFolders_NotSupportedForDrive);
        }
    }
}
