/*
 * Provides lookups over a case's directory entries by ID, by path, by root path, by inventory item
 * and by source, plus orphan cleanup, all forwarded to the injected directory entry repository. It
 * also implements a second interface for a source migration. Those members are implemented
 * explicitly, so they are reachable only through an IDirectoryEntrySourceMigration reference and
 * stay off the everyday model interface.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaRepository.CaseRepos.Metadata;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    internal sealed class DirectoryEntryModel : IDirectoryEntrySourceMigration, IDirectoryEntryModel
    {
        private readonly IDirectoryEntryRepository DirectoryEntryRepo;

        internal DirectoryEntryModel(IDirectoryEntryRepository directoryEntryRepo)
        {
            DirectoryEntryRepo = directoryEntryRepo;
        }

        public ICollection<DirectoryEntry> GetAllDirectoryEntries()
        {
            return DirectoryEntryRepo.GetAllDirectoryEntries();
        }

        public int GetCountOfDirectoryEntries()
        {
            return DirectoryEntryRepo.GetCountOfDirectoryEntries();
        }

        public ICollection<DirectoryEntry> GetDirectoryEntries(IEnumerable<int> directoryEntryIds)
        {
            return DirectoryEntryRepo.GetDirectoryEntries(directoryEntryIds);
        }

        public ICollection<DirectoryEntry> GetDirectoryEntriesForInventoryItems(IEnumerable<int> inventoryItemIds)
        {
            return DirectoryEntryRepo.GetDirectoryEntriesForInventoryItems(inventoryItemIds);
        }

        public ICollection<DirectoryEntry> GetDirectoryEntriesWithRootPath(string rootPath)
        {
            return DirectoryEntryRepo.GetDirectoryEntriesWithRootPath(rootPath);
        }

        /// <summary>
        /// GetDirectoryEntry is overloaded on int and string, so a call resolves to the ID lookup
        /// or the path lookup by its argument type.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(int directoryEntryId)
        {
            return DirectoryEntryRepo.GetDirectoryEntry(directoryEntryId);
        }

        public DirectoryEntry GetDirectoryEntry(string path)
        {
            return DirectoryEntryRepo.GetDirectoryEntry(path);
        }

        /// <summary>
        /// Returns a single path string, while GetFullFilePathsForSource below returns every path
        /// for the same source ID.
        /// </summary>
        public string GetFirstFullFilePathForSource(int sourceId)
        {
            return DirectoryEntryRepo.GetFirstFullFilePathForSource(sourceId);
        }

        public string GetFullFilePathForRootItem(int inventoryItemId)
        {
            return DirectoryEntryRepo.GetFullFilePathForRootItem(inventoryItemId);
        }

        public ICollection<string> GetFullFilePathsForSource(int sourceId)
        {
            return DirectoryEntryRepo.GetFullFilePathsForSource(sourceId);
        }

        /// <summary>
        /// Removal is delegated whole; what counts as an orphan entry is defined by the repository.
        /// </summary>
        public void RemoveOrphanEntries()
        {
            DirectoryEntryRepo.RemoveOrphanEntries();
        }

        #region MigrationSourceID Migration

        void IDirectoryEntrySourceMigration.AddOriginalPathColumn()
        {
            DirectoryEntryRepo.AddOriginalPathColumn();
        }

        void IDirectoryEntrySourceMigration.EnsurePathIndexIsNotUnique()
        {
            DirectoryEntryRepo.EnsurePathIndexIsNotUnique();
        }

        ICollection<DirectoryEntry> IDirectoryEntrySourceMigration.GetAllDirectorEntriesBySource(int sourceId)
        {
            return DirectoryEntryRepo.GetAllDirectorEntriesBySource(sourceId);
        }

        /// <summary>
        /// Sets the stored path of the entry with the given ID to newPath, passing both straight
        /// through with no check that the entry exists or that the path differs.
        /// </summary>
        void IDirectoryEntrySourceMigration.Update(int id, string newPath)
        {
            DirectoryEntryRepo.Update(id, newPath);
        }
        #endregion

    }
}
