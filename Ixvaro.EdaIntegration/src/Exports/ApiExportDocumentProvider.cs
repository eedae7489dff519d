/*
 * Reads the documents of one export in batches for the shared reader in ApiReaderBase. The id list
 * comes from the export's items, optionally including those already exported through the API. Each
 * batch is rebuilt from export items joined with inventory, content, edoc, email and appointment
 * records into ExportDocument objects. PreLoadDerivedMetadata then loads parent ids,
 * near-duplicate group assignments and email thread data for the batch.
 * PopulateDerivedDocumentMetadata runs per document and copies these onto it, along with
 * attachment and duplicate metadata.
 */
using EdaIntegrationContract.Exports;
using EdaIntegrationContract.Tagging;
using VELMELIA.GenUtils.Extensions;
using Ixvaro.EdaIntegration.Document;
using IXVARO.Eda;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
using Dupe = Ixvaro.EdaIntegration.Document.DupeMetadata;
using NearDupe = Ixvaro.EdaIntegration.NearDuplicate.NearDupeMetadata;
using Thread = Ixvaro.EdaIntegration.EmailThreading.EmailThreadMetadata;

namespace Ixvaro.EdaIntegration.Exports
{
    class ApiExportDocumentProvider : ApiReaderBase
    {
        /// <summary>
        /// Both projects are created from the case in the constructor and queried once per batch.
        /// </summary>
        readonly IEmailThreadingProject _emailThreadingProject;
        readonly int _exportId;
        readonly bool _includeApiExportedDocs;
        readonly INearDuplicateProject _ndProject;
        /// <summary>
        /// These three lookups hold data for the current batch only and are replaced by each
        /// PreLoadDerivedMetadata call.
        /// </summary>
        Dictionary<int, EdaThreadItem> _emailThreadingItems;
        IDictionary<int, Tuple<Guid, Guid, Guid, string>> _idLookup;
        Dictionary<int, NearDupeGroupItem> _nearDupeItems;

        internal ApiExportDocumentProvider(IEdaCase edaCase, int exportId, bool includeApiExportedDocs = true) : base(edaCase)
        {
            _exportId = exportId;
            _includeApiExportedDocs = includeApiExportedDocs;
            _emailThreadingProject = EmailThreadingProjectFactory.Create(edaCase);
            _ndProject = NearDuplicateProjectFactory.Create(edaCase);
        }

        protected override IEnumerable<int> GetAllDocumentIds()
            => EdaCase.ExportItemsModel.GetExportedInventoryIds(_exportId, _includeApiExportedDocs);

        protected override IEnumerable<EdaIntegrationContract.Document.IDocument> GetDocuments(IEnumerable<int> ids)
        {
            // The export items for the requested ids decide which documents exist. Every other
            // query uses the inventory ids taken from them, so an id with no export item yields no
            // document.
            var exportItems = EdaCase.ExportItemsModel.GetExportItemsForExportAndInventoryItems(_exportId, ids);
            var inventoryIds = exportItems.Select(x => x.InventoryItemID).ToList();

            var inventoryItems = EdaCase.InventoryItemModel.GetInventoryItemsByIds(inventoryIds, false).ToList();
            var contentItems = EdaCase.ContentItemModel.GetContentItems(inventoryIds);
            var edocs = EdaCase.EDocumentModel.GetEDocsForInventoryItems(inventoryIds);
            var emails = EdaCase.EmailModel.GetEmailsForInventoryItems(inventoryIds);
            var appointments = EdaCase.EmailModel.GetEmailAppointmentsForInventoryItems(inventoryIds);

            // One ExportDocument is built per export item. A related record missing for an id is
            // passed as the FirstOrDefault default, while the tag indexer throws for an inventory
            // id absent from the export's tag info.
            var expDocs = exportItems.Select(x => new ExportDocument(x,
                                                                     contentItems.FirstOrDefault(i => i.InventoryId == x.InventoryItemID),
                                                                     edocs.FirstOrDefault(i => i.InventoryId == x.InventoryItemID),
                                                                     inventoryItems.FirstOrDefault(i => i.Id == x.InventoryItemID),
                                                                     emails.FirstOrDefault(e => e.InventoryId == x.InventoryItemID),
                                                                     appointments.FirstOrDefault(a => a.InventoryId == x.InventoryItemID),
                                                                     EdaCase.HomeDir)
            {
                Tags = TagIdLookup[x.InventoryItemID],
            }).ToList();

            return expDocs;
        }

        protected override void PopulateDerivedDocumentMetadata(Document.Document doc)
        {
            // The cast assumes doc came from this provider's GetDocuments; a plain Document would
            // throw InvalidCastException.
            var transformed = (ExportDocument)doc;

            doc.ParentId = _idLookup[doc.InventoryId].Item1;
            doc.SourceDocumentId = _idLookup[doc.InventoryId].Item2;
            doc.FamilyParentId = _idLookup[doc.InventoryId].Item3;

            // Near-duplicate and thread metadata stay unset when the batch lookup has no entry for
            // the id.
            var ndItem = _nearDupeItems.GetValueOrDefault(transformed.InventoryId);
            if (ndItem is not null)
            {
                transformed.NearDuplicateMetadata = new NearDupe(ndItem);
            }

            var emailItem = _emailThreadingItems.GetValueOrDefault(doc.InventoryId);
            if (emailItem is not null)
            {
                transformed.EmailThreadingMetadata = new Thread(emailItem);
            }

            // Attachment metadata is parsed only from AttachData that is not blank.
            if (string.IsNullOrWhiteSpace(transformed.AttachData) is false)
            {
                transformed.AttachmentMetadata = new Document.AttachmentMetadata(transformed.AttachData);
            }

            // Item4 of the parent lookup serves as the duplicate id and is read only when the dupe
            // data is not empty.
            if (DupeRecord.IsEmptyDupData(transformed.DupData) is false)
            {
                var dupeId = _idLookup[transformed.InventoryId].Item4;
                transformed.DuplicateMetadata = new Dupe(transformed.DupData, dupeId);
            }
        }

        protected override void PreLoadDerivedMetadata(IEnumerable<int> ids)
        {
            // The ids are copied into an array once, so the near-duplicate and threading queries
            // get the same fixed set.
            var docIds = ids.ToArray();
            _idLookup = EdaCase.InventoryItemModel.GetParentLookupForInventoryIds(ids,
                                                                                  ContainerParentLookup,
                                                                                  _exportId);
            _nearDupeItems = GetNearDupeLookup(docIds);
            _emailThreadingItems = GetEmailThreadingLookup(docIds);
        }

        protected override void PreLoadTagIdLookup()
        {
            // Tags are loaded for the whole export in one query rather than per batch, because
            // PreLoadTagIdLookup runs once during initialization.
            TagIdLookup = EdaCase.TaggingModel.GetDocTagInfoForExport(_exportId)
                .ToDictionary(x => x.InventoryId,
                              y => y.Tags.Select(z => new Tagging.Tag(z.ID, z.Name) as ITag).ToList());
        }

        Dictionary<int, EdaThreadItem> GetEmailThreadingLookup(int[] docIds)
        {
            // ToDictionary is keyed on inventory id and throws if the threading project returns
            // two entries for one id.
            return _emailThreadingProject.GetThreadInformation(docIds)
                .ToDictionary(x => x.InventoryId);
        }

        Dictionary<int, NearDupeGroupItem> GetNearDupeLookup(int[] docIds)
        {
            // Group assignments are scoped to this export's id. As with threading, a repeated
            // inventory id would make ToDictionary throw.
            return _ndProject.GetGroupAssignments(_exportId, docIds.ToList())
                .ToDictionary(x => x.InventoryId);
        }
    }
}
