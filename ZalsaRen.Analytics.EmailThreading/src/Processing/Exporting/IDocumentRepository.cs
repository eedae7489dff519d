/*
 * Declares document storage: listing documents as string pairs, attachment ids for a parent, an
 * existence check, a count and deletion by id.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    using System;
    using System.Collections.Generic;

    public interface IDocumentRepository
    {
        #region functions

        void DeleteDocuments(IEnumerable<string> docIds);

        IEnumerable<Tuple<string, string>> GetDocuments();

        IEnumerable<string> GetAttachmentIds(string parentId);

        bool DocumentExists(string docId);

        int CountDocuments();

        #endregion functions
    }
}
