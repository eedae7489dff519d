/*
 * Filter over inventory items by file type. It records one definition per file type through the
 * case's filter model, skipping container types the filters ignore. It pages through items whose
 * type matches a definition's ValueID. It is active only when file-type filtering is enabled for
 * the case.
 */
namespace IXVARO.Eda.Filters
{
    using IXVARO.Eda.Models;
    using IXVARO.EdaData.Filtering;

    using System;
    using System.Collections.Generic;

    public sealed class FileTypeFilter : IXVARO.Eda.Filters.Filter
    {
        internal FileTypeFilter(IXVARO.Eda.Models.IEdaCase edaCase) : 
                base(edaCase, "File Type", "File Type")
        {
        }
        public sealed override string FilterName
        {
            get
            {
                return "FileTypeFilter";
            }
        }
        public sealed override bool IsEnabled
        {
            get
            {
                return EdaCase.Properties.FileTypeFilteringEnabled;
            }
        }
        /// <summary>
        /// A null includeItems is stored as given; an ignored container type returns without adding
        /// anything.
        /// </summary>
        public void AddFilterDefinition(int fileTypeId, string fileTypeDesc, bool? includeItems)
        {
            // don't add ignored container file types.
            if (EdaCase.FiltersModel.Filters.IgnoredContainerFileTypes.Contains(fileTypeId))
            {
                return;
            }
            IXVARO.EdaData.Filtering.FilterDefinition filterDefinition = new IXVARO.EdaData.Filtering.FilterDefinition {
                    IncludeItems = includeItems, 
                    FilterType = "FileTypeFilter", 
                    Value = fileTypeDesc, 
                    ValueID = fileTypeId
                }
            ;
            EdaCase.FiltersModel.AddDefinition(filterDefinition);
        }
        protected sealed override System.Func<int, int, System.Collections.Generic.ICollection<IXVARO.EdaData.Inventory.InventoryItem>> GetPagedQuery(IXVARO.EdaData.Filtering.FilterDefinition filterDefinition)
        {
            // The lambda captures the definition, so each page call asks for items of that
            // definition's file type with page and size p and n.
            return ((int p, int n) => EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByFileType(p, n, filterDefinition.ValueID));
        }
    }
}
