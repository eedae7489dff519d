using System.Collections.Generic;
using IXVARO.EdaData.Import;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Folder paths in the case, each linked to the inventory items found under it.
    /// </summary>
    public interface IDirectoryEntryModel
    {
        /// <summary>
        /// Removes all directory entries not associated with an inventory item.
        /// </summary>
        void RemoveOrphanEntries();

        /// <summary>
        /// Gets all of the directory entries in the case database
        /// </summary>
        ICollection<DirectoryEntry> GetAllDirectoryEntries();

        /// <summary>
        /// Gets the directory entry with the specified path in the case database.
        /// </summary>
        /// <param name="path">The directory path.</param>
        /// <returns>null, if an entry with the specified path was not found.</returns>
        DirectoryEntry GetDirectoryEntry(string path);

        /// <summary>
        /// Gets the directory entry with the specified id in the case database.
        /// </summary>
        /// <param name="directoryEntryId">Directory id.</param>
        /// <returns>null, if an entry with the specified id was not found.</returns>
        DirectoryEntry GetDirectoryEntry(int directoryEntryId);

        /// <summary>
        /// Gets the directory entries that have a root starting with the specified path.
        /// </summary>
        ICollection<DirectoryEntry> GetDirectoryEntriesWithRootPath(string rootPath);

        /// <summary>
        /// Counts every directory entry, orphans included until RemoveOrphanEntries runs.
        /// </summary>
        int GetCountOfDirectoryEntries();

        ICollection<DirectoryEntry> GetDirectoryEntries(IEnumerable<int> directoryEntryIds);

        /// <summary>
        /// Gives just one path of the source, for when a sample path is enough.
        /// </summary>
        string GetFirstFullFilePathForSource(int sourceId);

        ICollection<string> GetFullFilePathsForSource(int sourceId);

        ICollection<DirectoryEntry> GetDirectoryEntriesForInventoryItems(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// Path of the file on disk behind the top-level item that holds the given inventory item.
        /// </summary>
        string GetFullFilePathForRootItem(int inventoryItemId);
    }
}
