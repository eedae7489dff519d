namespace IXVARO.Eda.SavedSearches
{
    using IXVARO.Eda.Models;
    using System.Collections.Generic;
    using System.Linq;
    using IXVARO.EdaData.Inventory;
    using System;
    using System.IO;
    using VELMELIA.GenUtils.Extensions;

    public class FileFolderFilter
    {
        private IEdaCase _edaCase;
        public FileFolderFilter(IEdaCase edaCase)
        {
            _edaCase = edaCase;
        }

        /// <summary>
        /// With no path, builds the tree from the deepest folder shared by all directory entries.
        /// With a path, builds it under that folder. Only immediate children are returned.
        /// </summary>
        public SearchDirectoryEntry GetFilesAndFolders(string path = null)
        {
            List<DirectoryEntry> dirs = null;
            SearchDirectoryEntry root = null;

            if (path == null)
            {
                dirs = _edaCase.DirectoryEntryModel.GetAllDirectoryEntries().OrderBy(x=>x.Path).ToList();

                if (dirs.Count == 0)
                {
                    root = new SearchDirectoryEntry();
                }
                else
                {
                    string tempRootPath = dirs.FirstOrDefault().Path; //This is the first root directory to check. We will be going up a few directories to find the common case root (if necessary)
                    DirectoryInfo tempCommonRootDI = new DirectoryInfo(tempRootPath);

                    // Climbs from the first sorted path until every entry lies beneath it. A
                    // trailing backslash is added so that C:\Data never counts as the parent of
                    // C:\Data2.
                    while (tempCommonRootDI != null && !dirs.All(x => x.Path.AddBackslash().StartsWith(tempCommonRootDI.FullName.AddBackslash())))
                        tempCommonRootDI = tempCommonRootDI.Parent;

                    // No shared folder, for example entries on different drives: the placeholder
                    // "Case" root with ID -1 is used.
                    if (tempCommonRootDI == null) //First possibility - there is no intersection, there is a strange mixture of drives/shares in the data
                    {
                        root = new SearchDirectoryEntry(); //use the default case root, and use the root directories as our children
                    }
                    else
                    {
                        var tempDir = dirs.Where(x => x.Path.AddBackslash() == tempCommonRootDI.FullName.AddBackslash()).FirstOrDefault();

                        if (tempDir == null) //Second possibility ("normal"), the case root doesn't exist in the dirs list - we will create a 'temporary' entry from the root dir info, and use the case root as the parent
                        {
                            // ID 0 marks a root that exists only on disk, with no directory entry.
                            root = new SearchDirectoryEntry(tempCommonRootDI.FullName);
                        }
                        else //Third possibility - the entire case has literally one folder off of the case root, we will use this as our 'common case root' and use it's children (if any) as the children
                        {
                            root = new SearchDirectoryEntry(tempDir);
                            dirs.Remove(tempDir);
                        }
                    }
                }
            }
            else
            {
                dirs = _edaCase.DirectoryEntryModel.GetDirectoryEntriesWithRootPath(path).OrderBy(x => x.Path).ToList();
                var rootDirEntry = _edaCase.DirectoryEntryModel.GetDirectoryEntry(path);

                if (rootDirEntry == null)
                {
                    root = new SearchDirectoryEntry(path);
                }
                else
                {
                    root = new SearchDirectoryEntry(rootDirEntry);
                    dirs.Remove(rootDirEntry);
                }
            }

            // Only a root backed by a stored entry (ID above zero) can list container items.
            if (root.ID > 0)
            {
                root.Containers = _edaCase.InventoryItemModel.GetTopLevelItemsInDirectoryOfFileTypes(root.ID, _edaCase.FiltersModel.Filters.IgnoredContainerFileTypes).ToArray();
            }

            if (root.ID != -1)
            {
                dirs = dirs.Where(x => x.Path.AddBackslash().StartsWith(root.Path.AddBackslash())).ToList();
            }

            var children = new List<SearchDirectoryEntry>();
            string lastDir = null;
            foreach (var d in dirs)
            {
                // Sorted order keeps descendants right after their top folder, so paths under the
                // last added child are skipped.
                if (lastDir == null || !d.Path.AddBackslash().StartsWith(lastDir.AddBackslash()))
                {
                    var curDirInfo = new DirectoryInfo(d.Path);
                    if (root.ID == -1)
                    {
                        // With the placeholder root, each child is the drive or share root of a
                        // path.
                        while (curDirInfo.Parent != null)
                            curDirInfo = curDirInfo.Parent;
                    }
                    else
                    {
                        // Climbs to the ancestor directly beneath root. The filter at 599
                        // guarantees root is an ancestor, but an entry equal to root itself would
                        // climb to a null parent and throw.
                        while (curDirInfo.Parent.FullName.AddBackslash() != root.Path.AddBackslash())
                            curDirInfo = curDirInfo.Parent;
                    }

                    // Folders with no entry of their own become path-only children with ID 0.
                    if (!children.Any(x => x.Path.AddBackslash() == curDirInfo.FullName.AddBackslash()))
                    {
                        var tempDirEntry = dirs.FirstOrDefault(x => x.Path.AddBackslash() == curDirInfo.FullName.AddBackslash());
                        if (tempDirEntry == null)
                        {
                            children.Add(new SearchDirectoryEntry(curDirInfo.FullName));
                        }
                        else
                        {
                            children.Add(new SearchDirectoryEntry(tempDirEntry));
                        }
                        lastDir = curDirInfo.FullName;
                    }
                }
            }
            root.Children = children.ToArray(); 
                

            return root;
        }
    }

    public class SearchDirectoryEntry
    {
        public string Path { get; private set; }
        public int ID { get; private set; }
        public int FolderHash
        {
            get
            {
                // The hash is taken from the path string and varies across runtimes, so it must
                // not be persisted.
                return this.Path.GetHashCode();
            }
        }
        public string FolderName { get; private set; }

        public SearchDirectoryEntry[] Children { get; set; }
        public InventoryItem[] Containers { get; set; }

        /// <summary>
        /// Placeholder root: ID -1 and path "." mark the case-wide root that has no folder on disk.
        /// </summary>
        public SearchDirectoryEntry()
        {
            Children = new SearchDirectoryEntry[] { };
            Containers = new InventoryItem[] { };
            ID = -1;
            Path = ".";
            FolderName = "Case";
        }

        public SearchDirectoryEntry(string path) : this()
        {
            ID = 0;
            Path = path;
            FolderName = new DirectoryInfo(this.Path).Name;
        }

        public SearchDirectoryEntry(DirectoryEntry directoryEntry) : this()
        {
            ID = directoryEntry.Id;
            Path = directoryEntry.Path;
            FolderName = new DirectoryInfo(this.Path).Name;
        }
    }
}
