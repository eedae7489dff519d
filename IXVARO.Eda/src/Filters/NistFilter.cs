/*
 * Filter over inventory items marked NIST. It has a single definition, fetched by filter name, and
 * it is active only when NIST identification is enabled for the case.
 */
namespace IXVARO.Eda.Filters
{
    using IXVARO.Eda.Models;
    using IXVARO.EdaData.Filtering;

    using System;
    using System.Collections.Generic;

    public sealed class NistFilter : IXVARO.Eda.Filters.Filter
    {
        internal NistFilter(IXVARO.Eda.Models.IEdaCase edaCase) : 
                base(edaCase, "NIST", "NIST Items")
        {
        }
        public sealed override string FilterName
        {
            get
            {
                return "NistFilter";
            }
        }
        public sealed override bool IsEnabled
        {
            get
            {
                return EdaCase.Properties.NistIdentificationEnabled;
            }
        }
        public IXVARO.EdaData.Filtering.FilterDefinition GetFilterDefinition()
        {
            return EdaCase.FiltersModel.GetFilterDefinition(FilterName);
        }
        protected sealed override System.Func<int, int, System.Collections.Generic.ICollection<IXVARO.EdaData.Inventory.InventoryItem>> GetPagedQuery(IXVARO.EdaData.Filtering.FilterDefinition filterDefinition)
        {
            // The definition is ignored; every page comes from the NIST-item query, so all NIST
            // definitions page the same items.
            return ((int p, int n) => EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByIsNist(p, n));
        }
    }
}
