/*
 * Defines a filter over inventory items matched by custom file hash. It supplies a fixed filter
 * name, reads its stored definition through the case's filters model, and returns a delegate that
 * queries one page of items.
 */
using System;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Filtering;
using IXVARO.EdaData.Inventory;
using System.Collections.Generic;

namespace IXVARO.Eda.Filters
{
    public sealed class CustomFileHashFilter : Filter
    {
        internal CustomFileHashFilter(IEdaCase edaCase) : base(edaCase, "Custom File Hash", "Custom File Hash Items")
        {
        }

        public override sealed string FilterName => "CustomFileHashFilter";

        public FilterDefinition GetFilterDefinition()
        {
            // The definition is looked up by FilterName, so renaming that string changes which
            // stored definition is found.
            return EdaCase.FiltersModel.GetFilterDefinition(FilterName);
        }

        protected override sealed Func<int, int, ICollection<InventoryItem>> GetPagedQuery(FilterDefinition filterDefinition)
        {
            // The page arguments go unchanged to the inventory model, and EdaCase is read each
            // time the delegate runs rather than when it is created.
            return (p, n) => EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByCustomFileHash(p, n);
        }
    }
}
