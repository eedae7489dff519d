/*
 * Exposes deduplication results as a case filter: it is enabled only while the case's
 * deduplication setting is on, and it pages inventory items through the inventory model's
 * duplicate query.
 */
using IXVARO.Eda.Models;
using IXVARO.EdaData.Filtering;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Filters
{
    public sealed class DuplicatesFilter : Filter
    {
        internal DuplicatesFilter(IEdaCase edaCase) : base(edaCase, "Duplicates", "Duplicates") { }

        public sealed override string FilterName
        {
            get { return "DuplicatesFilter"; }
        }

        public sealed override bool IsEnabled
        {
            get { return EdaCase.Properties.DeduplicationEnabled; }
        }

        public FilterDefinition GetFilterDefinition()
        {
            // Looks up by FilterName, "DuplicatesFilter", not by the "Duplicates" strings given to
            // the base constructor.
            return EdaCase.FiltersModel.GetFilterDefinition(FilterName);
        }
        #region Filter Base Class Implementation
        protected sealed override Func<int, int, ICollection<InventoryItem>> GetPagedQuery(FilterDefinition filterDefinition)
        {
            // Page arguments pass straight through; the filterDefinition argument is not used.
            return (int p, int n) => EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByIsDuplicate(p, n);
        }
        #endregion
    }
}
