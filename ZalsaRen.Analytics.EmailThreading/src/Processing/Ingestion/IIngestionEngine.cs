/*
 * Declares a cancelable engine that ingests IDocumentInfo sequences under a load name. Its events
 * carry an IngestionException for errors and a list of strings for loaded documents. Counts report
 * loads and errors, and settable values cap concurrent readers, parsers and inserters and set the
 * insert batch size.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
    using System;
    using System.Collections.Generic;

    using IXVARO.Analytics.Common;

    public interface IIngestionEngine : ICancelableEngine
    {
        #region events

        event EventHandler<EventArgs<IngestionException>> IngestionError;

        event EventHandler<EventArgs<IList<string>>> DocumentsLoaded;

        #endregion

        #region functions

        void IngestDocuments(IEnumerable<IDocumentInfo> documents, string loadName);

        #endregion functions

        #region properties

        int LoadedDocumentCount { get; }

        int ErrorCount { get; }

        int MaxConcurrentReaders { get; set; }

        int MaxConcurrentParsers { get; set; }

        int MaxConcurrentInserters { get; set; }

        int InsertBatchSize { get; set; }

        #endregion properties
    }
}
