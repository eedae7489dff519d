/*
 * Turns a review sample's document source into inventory item ids to sample from, or into a count
 * of them. The source is either a whole-case inventory filter or a list of export, saved search or
 * tag ids. Both public methods first run ValidateSource, which requires ids for list-based sources
 * and forbids them for filter-based ones, and then switch on the source type. The id path reads
 * the case's inventory, export, saved search and tagging models and removes duplicates. The count
 * path uses count queries for the filter and tag sources and counts the saved search ids directly.
 * For saved searches and tags, a family option other than the default or IdentifiedDocumentsOnly
 * widens the result to whole document families.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Review;
using IXVARO.EdaData;
using IXVARO.EdaData.Tagging;

namespace IXVARO.Eda.Models.Review
{
    public class DocumentSourceInventoryIdSelector : IDocumentSourceInventoryIdSelector
    {
        /// <summary>
        /// The case supplies every model used here. ExportItems is read from it once in the
        /// constructor, while TaggingModel is read from it again on each access.
        /// </summary>
        private readonly IEdaCase EdaCase;
        private readonly IExportItemsModel ExportItems;

        public DocumentSourceInventoryIdSelector(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            ExportItems = EdaCase.ExportItemsModel;
        }

        private IEdaTaggingModel TaggingModel

        {
            get { return EdaCase.TaggingModel; }
        }

        /// <summary>
        /// Validation runs first, so a mismatch between source and ids throws
        /// ReviewSampleGenerationException instead of returning an empty or whole-case set. Each
        /// inventory id appears only once in the result.
        /// </summary>
        public ICollection<int> GetDocumentsToChooseFrom(DocumentSourceTypes source, IEnumerable<int> documentSourceIds, DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily)
        {
            ValidateSource(source, documentSourceIds);
            
            return DocumentsToChooseFrom(source, documentSourceIds, documentSourceIncludeFamily);
        }

        /// <summary>
        /// Count counterpart of GetDocumentsToChooseFrom, with the same validation and the same
        /// family option for saved searches and tags.
        /// </summary>
        public int GetDocumentSourceCount(DocumentSourceTypes source, IEnumerable<int> documentSourceIds, DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily)
        {
            ValidateSource(source, documentSourceIds);

            return GetDocumentCount(source, documentSourceIds, documentSourceIncludeFamily);
        }

        private ICollection<int> DocumentsToChooseFrom(DocumentSourceTypes source, IEnumerable<int> documentSourceIds, DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily)
        {
            // Null ids become an empty array, so the branches below can enumerate them without
            // null checks.
            var ids = (documentSourceIds ?? Enumerable.Empty<int>()).ToArray();
            IEnumerable<int> docsToChooseFrom;
            switch (source)
            {
                case DocumentSourceTypes.AllDocuments:
                case DocumentSourceTypes.IncludedDocuments:
                case DocumentSourceTypes.ExcludedDocuments:
                    // The three filter sources take no ids, which validation has already ensured,
                    // and map onto the inventory filter state of the same name.
                    var filterState = GetInventoryItemFilterState(source);
                    docsToChooseFrom = EdaCase.InventoryItemModel.GetInventoryIdsWithFilterState(filterState, true);
                    break;
                case DocumentSourceTypes.ExportedDocuments:
                    // Each export id adds the inventory ids of that export. Overlap between
                    // exports is removed by the Distinct at the end.
                    docsToChooseFrom = ids.SelectMany(i => ExportItems.GetInventoryIdsForExport(i,true));
                    break;
                case DocumentSourceTypes.SavedSearches:
                    var savedSearchIds = EdaCase.SavedSearchModel.GetUniqueInventoryIdsForSearches(ids);
                    // The enum's default value is treated like IdentifiedDocumentsOnly, so an
                    // unset option returns only the matched documents. Any other value expands
                    // them to their families.
                    if ((documentSourceIncludeFamily == default(DocumentSourceIncludeFamilyTypes)) || (documentSourceIncludeFamily == DocumentSourceIncludeFamilyTypes.IdentifiedDocumentsOnly))
                    {
                        docsToChooseFrom = savedSearchIds;
                    }
                    else
                    {
                        docsToChooseFrom = EdaCase.InventoryItemModel.ExpandFamilies(savedSearchIds);
                    }
                    break;
                case DocumentSourceTypes.Tags:
                    var tags = TaggingModel.GetAllTags();
                    if ((documentSourceIncludeFamily == default(DocumentSourceIncludeFamilyTypes)) || (documentSourceIncludeFamily == DocumentSourceIncludeFamilyTypes.IdentifiedDocumentsOnly))
                    {
                        docsToChooseFrom = ids.SelectMany(i =>
                        {
                            // Each tag id is matched against the full tag list fetched once above.
                            // This variant passes the tag object, not its id, to the tagging
                            // model.
                            var tag = tags.FirstOrDefault(t => t.ID == i);
                            return TaggingModel.GetTaggedInventoryItemIds(tag);
                        });
                    }
                    else
                    {
                        docsToChooseFrom = ids.SelectMany(i =>{
                            var tag = tags.FirstOrDefault(t => t.ID == i);
                            return TaggingModel.GetTaggedFamilyInventoryItemIds(tag.ID);
                            });
                    }
                    break;
                default:
                    // Sources not listed above yield no documents.
                    docsToChooseFrom = new int[] {};
                    break;
            }
            // Duplicates across searches, tags or exports are dropped here. For example, tags 3
            // and 7 both applied to document 42 give 42 once.
            return docsToChooseFrom.Distinct().ToList().ToArray();
        }

        /// <summary>
        /// For tags, all ids are passed together to the tagging model's count methods, so no id
        /// list is built. Saved searches still fetch their unique ids and count them, expanding
        /// families first when asked. Every other source returns 0.
        /// </summary>
        private int DocumentsToChooseFromCount(DocumentSourceTypes source, IEnumerable<int> documentSourceIds, DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily)
        {
            var ids = documentSourceIds ?? Enumerable.Empty<int>();
            switch (source)
            {
                case DocumentSourceTypes.Tags:
                    if ((documentSourceIncludeFamily == default(DocumentSourceIncludeFamilyTypes)) || (documentSourceIncludeFamily == DocumentSourceIncludeFamilyTypes.IdentifiedDocumentsOnly)) 
                    { return TaggingModel.GetTaggedInventoryItemIdsCount(ids); }
                    else 
                    { return TaggingModel.GetTaggedFamilyInventoryItemIdsCount(ids); }
                case DocumentSourceTypes.SavedSearches:
                    var docsToChooseFrom = EdaCase.SavedSearchModel.GetUniqueInventoryIdsForSearches(ids);
                    if ((documentSourceIncludeFamily == default(DocumentSourceIncludeFamilyTypes)) || (documentSourceIncludeFamily == DocumentSourceIncludeFamilyTypes.IdentifiedDocumentsOnly))
                    { return docsToChooseFrom.Count(); }
                    else 
                    { return EdaCase.InventoryItemModel.ExpandFamilies(docsToChooseFrom).Count(); }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Filter sources use the inventory model's count query. Saved searches and tags go to
        /// DocumentsToChooseFromCount. Every other source, ExportedDocuments included, gives 0.
        /// </summary>
        private int GetDocumentCount(DocumentSourceTypes source, IEnumerable<int> documentSourceIds, DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily)
        {
            switch (source)
            {
                case DocumentSourceTypes.AllDocuments:
                case DocumentSourceTypes.IncludedDocuments:
                case DocumentSourceTypes.ExcludedDocuments:
                    var filterState = GetInventoryItemFilterState(source);
                    return EdaCase.InventoryItemModel.GetCountOfItemsWithFilterState(filterState, true);
                case DocumentSourceTypes.SavedSearches:
                    return DocumentsToChooseFromCount(source, documentSourceIds, documentSourceIncludeFamily);
                case DocumentSourceTypes.Tags:
                    return DocumentsToChooseFromCount(source, documentSourceIds, documentSourceIncludeFamily);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Any source type other than the three filter types throws ArgumentOutOfRangeException.
        /// </summary>
        private InventoryItemFilterState GetInventoryItemFilterState(DocumentSourceTypes documentSourceType)
        {
            if (documentSourceType.Equals(DocumentSourceTypes.AllDocuments))
            {
                return InventoryItemFilterState.AllDocuments;
            }

            if (documentSourceType.Equals(DocumentSourceTypes.ExcludedDocuments))
            {
                return InventoryItemFilterState.ExcludedDocuments;
            }

            if (documentSourceType.Equals(DocumentSourceTypes.IncludedDocuments))
            {
                return InventoryItemFilterState.IncludedDocuments;
            }

            throw new ArgumentOutOfRangeException("documentSourceType");
        }

        /// <summary>
        /// A non-null but empty id list counts as no ids here. A source type not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void ValidateSource(DocumentSourceTypes source, IEnumerable<int> documentSourceIds = null)
        {
            switch (source)
            {
                case DocumentSourceTypes.AllDocuments:
                case DocumentSourceTypes.IncludedDocuments:
                case DocumentSourceTypes.ExcludedDocuments:
                    if (documentSourceIds != null && documentSourceIds.Any())
                    {
                        throw new ReviewSampleGenerationException(
                            source + " was specified while DocumentSourceIDs were provided, " +
                            "this indicates a conflicting configuration settings.");
                    }
                    break;
                case DocumentSourceTypes.Tags:
                case DocumentSourceTypes.SavedSearches:
                case DocumentSourceTypes.ExportedDocuments:
                    if (documentSourceIds == null || !documentSourceIds.Any())
                    {
                        throw new ReviewSampleGenerationException(
                            source + " was specified while no DocumentSourceIDs were provided, " +
                            "this indicates a conflicting configuration settings.");
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
    }
}
