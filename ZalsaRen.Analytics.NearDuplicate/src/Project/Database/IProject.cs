/*
 * Base project: ingestion and similarity repositories, factories for an ingester and an index
 * engine, and document listing and deletion by id.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IProject
    {
        IIngestionRepository IngestionRepository { get; }
        ISimilarityRepository SimilarityRepository { get; }
        IIngester CreateIngester();
        IIndexEngine CreateIndexEngine();
        IEnumerable<string> GetDocumentIds();
        void DeleteDocuments(List<string> docIds);
    }
}
