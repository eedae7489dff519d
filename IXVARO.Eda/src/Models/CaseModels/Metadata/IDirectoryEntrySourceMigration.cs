/*
 * Extends the directory entry model with a per-source entry listing, a path update by entry id,
 * and two parameterless operations that return nothing.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IDirectoryEntrySourceMigration : IDirectoryEntryModel
    {
        ICollection<DirectoryEntry> GetAllDirectorEntriesBySource(int sourceId);
        void Update(int id, string newPath);
        void EnsurePathIndexIsNotUnique();
        void AddOriginalPathColumn();
    }
}
