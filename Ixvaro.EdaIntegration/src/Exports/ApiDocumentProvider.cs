/*
 * Supplies an explicit list of inventory ids to the batch reader in ApiReaderBase and turns each
 * batch into Document objects. Ids come in directly or as document Guids mapped through the
 * inventory model. GetBatch pages through them and calls GetDocuments to join each inventory item
 * with its content item, edoc, email and appointment. It then fills parent ids from a lookup that
 * PreLoadDerivedMetadata loads for the same batch beforehand.
 */
using EdaIntegrationContract.Tagging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvaro.EdaIntegration.Exports
{
    class ApiDocumentProvider : ApiReaderBase
    {
        readonly IEnumerable<int> _documentIds;
        IDictionary<int, Tuple<Guid, Guid, Guid, string>> _idLookup;

        /// <summary>
        /// The sequence is kept as given, and its order is the order in which batches are read.
        /// </summary>
        internal ApiDocumentProvider(IXVARO.Eda.Models.IEdaCase edaCase, IEnumerable<int> inventoryIds) : base(edaCase)
        {
            _documentIds = inventoryIds;
        }

        internal ApiDocumentProvider(IXVARO.Eda.Models.IEdaCase edaCase, IEnumerable<Guid> documentIds) : base(edaCase)
        {
            // Guids are turned into inventory ids through the inventory model, so both
            // constructors feed the same int-based paging.
            _documentIds = EdaCase.InventoryItemModel.InventoryIdsFromGuids(documentIds);
        }

        protected override IEnumerable<int> GetAllDocumentIds()
            => _documentIds;

        protected override IEnumerable<EdaIntegrationContract.Document.IDocument> GetDocuments(IEnumerable<int> ids)
        {
            // Each related record is found by a FirstOrDefault scan per item. An item with no
            // email, edoc, content item or appointment gets the default for that slot instead of
            // failing.
            var inventoryItems = EdaCase.InventoryItemModel.GetInventoryItemsByIds(ids, false);
            var contentItems = EdaCase.ContentItemModel.GetContentItems(ids);
            var edocs = EdaCase.EDocumentModel.GetEDocsForInventoryItems(ids);
            var emails = EdaCase.EmailModel.GetEmailsForInventoryItems(ids);
            var appointments = EdaCase.EmailModel.GetEmailAppointmentsForInventoryItems(ids);

            // The tag indexer throws KeyNotFoundException for an inventory id that
            // PreLoadTagIdLookup found no tag info for. ToList materializes the documents so they
            // are built once.
            var transformed = inventoryItems.Select(x => new Document.Document(x,
                                                                               contentItems.FirstOrDefault(e => e.InventoryId == x.Id),
                                                                               edocs.FirstOrDefault(e => e.InventoryId == x.Id),
                                                                               emails.FirstOrDefault(e => e.InventoryId == x.Id),
                                                                               appointments.FirstOrDefault(a => a.InventoryId == x.Id),
                                                                               EdaCase.HomeDir)
            {
                Tags = TagIdLookup[x.Id],
            });

            return transformed.ToList();
        }

        protected override void PopulateDerivedDocumentMetadata(Document.Document doc)
        {
            // Item1 to Item3 of the lookup become the parent, source document and family parent
            // ids. The indexer throws if the id was not in the batch passed to
            // PreLoadDerivedMetadata.
            doc.ParentId = _idLookup[doc.InventoryId].Item1;
            doc.SourceDocumentId = _idLookup[doc.InventoryId].Item2;
            doc.FamilyParentId = _idLookup[doc.InventoryId].Item3;
        }

        protected override void PreLoadDerivedMetadata(IEnumerable<int> ids)
        {
            // The last argument is 0 here, where the export provider passes its export id.
            _idLookup = EdaCase.InventoryItemModel.GetParentLookupForInventoryIds(ids,
                                                                                  ContainerParentLookup,
                                                                                  0);
        }

        protected override void PreLoadTagIdLookup()
        {
            // Tag info is fetched for all of the provider's ids in one call and keyed by inventory
            // id. ToDictionary throws if the same id comes back twice.
            TagIdLookup = EdaCase.TaggingModel.GetDocTagInfo(_documentIds.ToList())
                .ToDictionary(x => x.InventoryId, 
                              y => y.Tags.Select(z => new Tagging.Tag(z.ID, z.Name) as ITag).ToList());
        }

    }
}
