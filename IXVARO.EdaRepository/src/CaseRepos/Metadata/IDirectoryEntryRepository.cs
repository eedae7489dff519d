namespace IXVARO.EdaRepository.CaseRepos.Metadata;

using System.Collections.Generic;
using IXVARO.EdaData.Inventory;

/// <summary>
/// Case database repository interface for directory entries.
/// </summary>
public interface IDirectoryEntryRepository
{
    /// <summary>
    /// Adds the original path column to the dev database (used for migration)
    /// </summary>
    void AddOriginalPathColumn();

    /// <summary>
    /// Ensures the root_path__original_case index in DirectoryEntry is not unique
    /// </summary>
    void EnsurePathIndexIsNotUnique();

    /// <summary>
    /// Gets the all directory entries for a given source.
    /// </summary>
    /// <param name="sourceId">The source id</param>
    /// <returns></returns>
    ICollection<DirectoryEntry> GetAllDirectorEntriesBySource(int sourceId);

    /// <summary>
    /// Gets all directory entries.
    /// </summary>
    /// <returns></returns>
    ICollection<DirectoryEntry> GetAllDirectoryEntries();

    /// <summary>
    /// Gets the count of directory entries.
    /// </summary>
    /// <returns></returns>
    int GetCountOfDirectoryEntries();

    /// <summary>
    /// Gets the directory entries associated with the provided collection of ids.
    /// </summary>
    /// <param name="directoryEntryIds"></param>
    /// <returns></returns>
    ICollection<DirectoryEntry> GetDirectoryEntries(IEnumerable<int> directoryEntryIds);

    /// <summary>
    /// Gets the directory entries for the provided collection of inventory item ids.
    /// </summary>
    /// <param name="inventoryItemIds"></param>
    /// <returns></returns>
    ICollection<DirectoryEntry> GetDirectoryEntriesForInventoryItems(IEnumerable<int> inventoryItemIds);

    /// <summary>
    /// Gets the directory entries with the provided root path. This corresponds to the source name, so this brings
    /// back all directory entries associated with a single source.
    /// </summary>
    /// <param name="rootPath"></param>
    /// <returns></returns>
    ICollection<DirectoryEntry> GetDirectoryEntriesWithRootPath(string rootPath);

    /// <summary>
    /// Gets the directory entry.
    /// </summary>
    /// <param name="directoryEntryId">The directory entry id.</param>
    /// <returns></returns>
    DirectoryEntry GetDirectoryEntry(int directoryEntryId);

    /// <summary>
    /// Gets the directory entry based on a loose string path.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    DirectoryEntry GetDirectoryEntry(string path);

    /// <summary>
    /// Gets the first full file path for a given source id.
    /// </summary>
    /// <param name="sourceId"></param>
    /// <returns></returns>
    string GetFirstFullFilePathForSource(int sourceId);

    /// <summary>
    /// Gets the first full file path for an inventory item..
    /// </summary>
    /// <param name="inventoryItemId">The inventory item id.</param>
    /// <returns></returns>
    string GetFullFilePathForRootItem(int inventoryItemId);

    /// <summary>
    /// Gets all full file paths for a source. This will return multiple items when there are multiple
    /// top-level items in a given source - i.e. more than one zip or attachment messages, etc.
    /// </summary>
    /// <param name="sourceId">The source id.</param>
    /// <returns></returns>
    ICollection<string> GetFullFilePathsForSource(int sourceId);

    /// <summary>
    /// When a source is rebuilt, the directory entries no longer used (orphaned) get
    /// removed during batch indexing. This causes pain at export time because ScriptConductor
    /// still includes the files in context (e.g. %files in an executable).
    /// </summary>
    void RemoveOrphanEntries();

    /// <summary>
    /// Updates the directory entry path with the new one. Only this one should ever be used to update paths.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="newPath"></param>
    void Update(int id, string newPath);
}
