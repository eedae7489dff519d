/*
 * Represents one directory as a path plus two lists that callers fill after construction: child
 * directory nodes and the integer ids of the files it holds. The count and emptiness properties
 * are read live from those lists, so they always reflect the current contents.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.DataObjects
{
    [ExcludeFromCodeCoverage]
    public class DirectoryData : IDirectoryData
    {
        public DirectoryData(string path)
        {
            Path = path;
            ChildDirectories = new List<IDirectoryData>();
            FileIds = new List<int>();
        }

        public int ChildCount => ChildDirectories.Count;

        public IList<IDirectoryData> ChildDirectories { get; }

        public bool ContainsFiles => FileIds.Any();

        public int FileCount => FileIds.Count;

        public IList<int> FileIds { get; }

        public bool HasChildren => ChildDirectories.Any();

        public string Path { get; }
    }
}
