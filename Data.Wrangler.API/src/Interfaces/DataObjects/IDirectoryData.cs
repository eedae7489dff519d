/*
 * Read-only view of one directory node: its path, the child directories below it, and the integer
 * IDs of the files it holds.
 */
using System.Collections.Generic;

namespace Data.Wrangler.API.Interfaces.DataObjects
{
    public interface IDirectoryData
    {
        int ChildCount { get; }

        IList<IDirectoryData> ChildDirectories { get; }

        bool ContainsFiles { get; }

        int FileCount { get; }

        IList<int> FileIds { get; }

        bool HasChildren { get; }

        string Path { get; }
    }
}
