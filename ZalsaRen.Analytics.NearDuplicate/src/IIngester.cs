/*
 * Ingests a sequence of documents with an optional cancellation token. Failures are reported
 * through an event that carries an IngestionException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IXVARO.Analytics.Common;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public interface IIngester
    {
        event EventHandler<EventArgs<IngestionException>> IngestionError;

        void IngestDocuments(IEnumerable<IDocumentInfo> documents, CancellationToken token = default(CancellationToken));
    }
}
