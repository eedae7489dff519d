/*
 * Deletes documents by id and separately removes orphaned data.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IDeletionRepository
    {
        void DeleteDocuments(List<string> docIds);
        void DeleteOrphanData();
    }
}
