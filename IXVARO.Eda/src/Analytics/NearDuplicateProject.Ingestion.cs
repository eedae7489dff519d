using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXVARO.Analytics.Common;
using IXVARO.EdaData;
using ZalsaRen.Analytics.NearDuplicate;

namespace IXVARO.Eda.Analytics
{
    public partial class NearDuplicateProject
    {
        /// <summary>
        /// Feeds the case's content not yet in the near-duplicate project (with the case's excluded
        /// phrases stripped) to the project's ingester, marks it Processed, and returns how many
        /// documents were read.
        /// </summary>
        public int IngestNewDocuments(CancellationToken token, EventHandler<EventArgs<IngestionException>> errorCallback)
        {
            var ingester = NdProject.CreateIngester();
            ingester.IngestionError += errorCallback;

            var stripper = new ExcludedContentStripper(_edaCase.NearDuplicateModel.GetAllExcludedContentPhrases());
            var retriever = new NearDupeContentRetriever(_edaCase, Math.Min(DocumentsPerBatch, _maxDocumentsPerBatch), _headRoomFactor);

            var ingestedIds = new List<int>();
            var documents = RetrieveContents(retriever, stripper, token).Select(doc =>
            {
                ingestedIds.Add(Convert.ToInt32(doc.DocumentId));
                return doc;
            });
            ingester.IngestDocuments(documents, token);

            if (ingestedIds.Any())
            {
                UpdateNearDupeStatusAsync(ingestedIds, AnalyticsStatus.Processed, errorCallback);
            }
            return ingestedIds.Count;
        }

        /// <summary>
        /// Drops the documents held by the near-duplicate project and marks every item not
        /// processed, so the next run ingests and compares them again (after a threshold change).
        /// </summary>
        public void ResetIndexing()
        {
            var ids = NdProject.GetDocumentIds().ToList();
            if (ids.Any())
            {
                NdProject.DeleteDocuments(ids);
            }
            ResetNearDupeStatus();
        }
    }
}
