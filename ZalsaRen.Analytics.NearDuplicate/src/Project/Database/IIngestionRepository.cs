/*
 * Creates a document set from ingestion records, returning a list of strings, and lists stored
 * document ids.
 */
using System.Collections.Generic;
using ZalsaRen.Analytics.NearDuplicate.Controller.Ingest;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IIngestionRepository
    {
        IList<string> CreateDocSet(IList<IngestionRecord> documents);
        IEnumerable<string> GetDocumentIds();
    }
}
