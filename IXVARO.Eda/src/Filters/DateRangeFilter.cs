/*
 * Provides a date range filter for an EDA case, which counts as enabled once it has at least one
 * filter definition. A new range defaults to the earliest and latest date bounds reported by the
 * inventory. Where the inventory reports no bound, it falls back to the allowable minimum or
 * maximum date. Each definition's paged query reads its adjusted start and end dates from the
 * filters model.
 */
using System;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Filtering;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Models;
using IXVARO.EdaCommon;

namespace IXVARO.Eda.Filters
{
    public sealed class DateRangeFilter : Filter
    {
        internal DateRangeFilter(IEdaCase edaCase) 
            : base(edaCase, "Date Range", "Date Range")
        { }

        public override sealed string FilterName
        {
            get { return "DateRangeFilter"; }
        }

        public override sealed bool IsEnabled
        {
            // Zero definitions means the filter is off, even though the instance still exists.
            get { return this.GetFilterDefinitions().Count > 0; }
        }

        public override sealed bool IsExcludingItems
        {
            get { return this.EdaCase.FiltersModel.IsFilterExcludingItems(this.FilterName, true); }
        }

        public static DateTime GetInventoryMaximumDate(IEdaCase edaCase)
        {
            // Latest included date
            var dateFilterUpperBound = edaCase.InventoryItemModel.GetMaxDateFilterUpperBound();

            // With no reported bound, this uses the allowable maximum. `.Date` drops the time of
            // day, so 17:30 on a given day becomes midnight of that day.
            return dateFilterUpperBound == null ? FilterValues.MaximumAllowableDate.Date : dateFilterUpperBound.Value.Date;
        }

        public static DateTime GetInventoryMinimumDate(IEdaCase edaCase)
        {
            var dateFilterLowerBound = edaCase.InventoryItemModel.GetMinDateFilterLowerBound();

            return dateFilterLowerBound == null ? FilterValues.MinimumAllowableDate.Date : dateFilterLowerBound.Value.Date;
        }

        public FilterDefinition AddDateRangeFilter()
        {
            // The default range spans the whole inventory, so a freshly added filter excludes
            // nothing by date.
            var startDate = DateRangeFilter.GetInventoryMinimumDate(this.EdaCase);
            var endDate = DateRangeFilter.GetInventoryMaximumDate(this.EdaCase);

            return this.EdaCase.FiltersModel.AddDateRangeFilter(startDate, endDate, true, true);
        }

        protected override sealed Func<int, int, ICollection<InventoryItem>> GetPagedQuery(FilterDefinition filterDefinition)
        {
            // Both dates are resolved once, before the lambda is built. A query that already
            // exists keeps these values even if the definition changes later.
            var startDate = this.EdaCase.FiltersModel.GetDateRangeFilterAdjustedStartDate(filterDefinition);
            var endDate = this.EdaCase.FiltersModel.GetDateRangeFilterAdjustedEndDate(filterDefinition);

            return (p, n) =>
                this.EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByDateFilter(p, n, startDate, endDate);
        }
    }
}
