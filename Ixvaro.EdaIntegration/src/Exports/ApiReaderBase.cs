/*
 * Holds the paging and enrichment logic shared by the API document readers. The first GetBatch
 * call loads case-wide lookups (custodians, import sets, sources, directories, tags, top-level
 * file paths and container parents) and the full id list. Each call then takes the next slice of
 * ids, asks the subclass for documents, lets it preload per-batch metadata, and fills each
 * document in parallel from the lookups. Subclasses supply the ids, the document construction, and
 * the tag and derived-metadata loading.
 */
using VELMELIA.GenUtils.Extensions;
using Ixvaro.EdaIntegration.Document;
using Ixvaro.EdaIntegration.Import;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IDocument = EdaIntegrationContract.Document.IDocument;

namespace Ixvaro.EdaIntegration.Exports
{
    abstract class ApiReaderBase
    {
        protected readonly IEdaCase EdaCase;
        protected Dictionary<int, string> TopLevelFileLookup;
        protected Dictionary<int, EdaIntegrationContract.Import.ICustodian> CustodianLookup;
        protected Dictionary<int, string> DirectoryLookup;
        protected Dictionary<int, EdaIntegrationContract.Import.IImportSet> ImportSetLookup;
        protected Dictionary<int, EdaIntegrationContract.Import.ISource> SourceLookup;
        protected Dictionary<int, List<EdaIntegrationContract.Tagging.ITag>> TagIdLookup;
        protected IDictionary<int, Tuple<int, Guid>> ContainerParentLookup;
        IEnumerable<int> _documentIds;
        /// <summary>
        /// The count of ids handed out so far, used as the Skip offset for the next batch.
        /// </summary>
        int _documentsRead;
        bool _isInitialized;

        protected ApiReaderBase(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        /// <summary>
        /// With 250 ids and a batch size of 100, calls return 100, 100 and 50 documents. Every
        /// later call returns an empty list, since Skip passes the end.
        /// </summary>
        public IEnumerable<IDocument> GetBatch(int batchSize)
        {
            if (_isInitialized is false)
            {
                // Common lookups are loaded once per instance, before the ids are fetched.
                // PreLoadTagIdLookup runs inside this call, so TagIdLookup is ready before any
                // GetDocuments call.
                PreLoadCommonLookupValues();
                _documentIds = GetAllDocumentIds();
                _isInitialized = true;
            }

            var ids = _documentIds.Skip(_documentsRead)
                                  .Take(batchSize)
                                  .ToArray();

            _documentsRead += ids.Length;

            var docs = GetDocuments(ids).ToList();
            // Derived metadata is preloaded after the documents are built but before the parallel
            // loop, because PopulateDerivedDocumentMetadata reads it.
            PreLoadDerivedMetadata(ids);

            // Each iteration writes only its own document and reads the shared lookups. The cast
            // requires GetDocuments to return Document instances.
            Parallel.ForEach(docs, idoc =>
            {
                var doc = (Document.Document)idoc;

                doc.Directory = DirectoryLookup.GetValueOrDefault(doc.DirectoryId) ?? string.Empty;
                doc.Custodian = CustodianLookup.GetValueOrDefault(doc.CustodianId);
                doc.Source = SourceLookup.GetValueOrDefault(doc.SourceId);

                if (doc.Source is not null)
                {
                    doc.ImportSet = ImportSetLookup.GetValueOrDefault(doc.Source.ImportSetId);
                }

                // Items at level 0 use their own directory and file name as the source file.
                // Deeper items take the path of their top-level document, or an empty string when
                // it is not in the lookup.
                doc.SourceFile = doc.Level is not 0
                    ? TopLevelFileLookup.GetValueOrDefault(doc.SourceDocumentInventoryId) ?? string.Empty
                    : doc.Directory.CombinePathSafe(doc.FileName);

                PopulateDerivedDocumentMetadata(doc);
            });

            return docs;

        }

        protected abstract IEnumerable<int> GetAllDocumentIds();

        protected abstract IEnumerable<IDocument> GetDocuments(IEnumerable<int> ids);

        protected void PreLoadCommonLookupValues()
        {
            var custodianManager = new CustodianManager(EdaCase);
            CustodianLookup = custodianManager.All()
                .ToDictionary(x => x.Id);

            var importSetMngr = new ImportSetManager(EdaCase);
            ImportSetLookup = importSetMngr.All()
                .ToDictionary(x => x.Id);

            var sourceManager = new SourceManager(EdaCase);
            SourceLookup = sourceManager.All()
                .ToDictionary(x => x.Id);

            DirectoryLookup = EdaCase.DirectoryEntryModel
                .GetAllDirectoryEntries()
                .Select(x => new KeyValuePair<int, string>(x.Id, x.Path))
                .ToDictionary(k => k.Key, v => v.Value);

            PreLoadTagIdLookup();

            var topFileInfos = EdaCase.InventoryItemModel.GetAllTopLevelFileInfo();
            // DirectoryLookup must be built before this line, because each top-level path starts
            // from the file's directory path. An unknown directory id falls back to an empty
            // string.
            TopLevelFileLookup = topFileInfos.ToDictionary(k => k.InventoryPid,
                                                           v => (DirectoryLookup.GetValueOrDefault(v.DirectoryId) ?? string.Empty)
                                                                               .CombinePathSafe(v.Filename));

            // Container parents are loaded last, and subclasses pass them into the parent lookup
            // in PreLoadDerivedMetadata.
            PreloadContainers();
        }

        protected abstract void PopulateDerivedDocumentMetadata(Document.Document doc);

        protected abstract void PreLoadDerivedMetadata(IEnumerable<int> ids);

        protected abstract void PreLoadTagIdLookup();

        private void PreloadContainers()
        {
            ContainerParentLookup = EdaCase.InventoryItemModel.GetContainerParentLookup();
        }
    }
}
