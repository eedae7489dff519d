/*
 * Exposes a case's date range filters through the integration contract. Every call goes straight
 * to the case's FiltersModel. Results come back as fresh DateRangeFilterDefinition objects, and
 * deletes pass only the ID.
 */
using System;
using EdaIntegrationContract.Filters;
using System.Collections.Generic;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using System.Linq;

namespace Ixvaro.EdaIntegration.Filters
{
    public class DateRangeFilterManager : IDateRangeFilterManager
    {
        public static readonly DateTime DateRangeFilterMax = new DateTime(2079, 6, 6, 23, 59, 29, 998);
        public static readonly DateTime DateRangeFilterMin = new DateTime(1900, 1, 1);
        private readonly IEdaCase EdaCase;

        internal DateRangeFilterManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        /// <summary>
        /// The returned definition is built from the model's stored filter, so its ID and values
        /// are those the model recorded, not just the arguments echoed back.
        /// </summary>
        public IDateRangeFilterDefinition AddDateRangeFilter(DateTime startDate, DateTime endDate, bool includeItems = true, bool runResolveFilters = true)
        {
            var fd = EdaCase.FiltersModel.AddDateRangeFilter(startDate, endDate, includeItems, runResolveFilters);

            return new DateRangeFilterDefinition() { ID = fd.Id, StartDate = fd.StartDate, EndDate = fd.EndDate, IncludeItems = fd.IncludeItems };
        }

        public void DeleteAllDateRangeFilters()
        {
            EdaCase.FiltersModel.DeleteAllDateRangeFilters();
        }

        public void DeleteDateRangeFilter(IDateRangeFilterDefinition filterDefinition)
        {
            // Only ID is copied into the filter definition passed to the model, so the argument's
            // dates and include flag play no part in the delete.
            EdaCase.FiltersModel.DeleteDateRangeFilter(new IXVARO.EdaData.Filtering.FilterDefinition() { Id = filterDefinition.ID });
        }

        public void DeleteDateRangeFilters(IEnumerable<IDateRangeFilterDefinition> filterDefinitions)
        {
            EdaCase.FiltersModel.DeleteDateRangeFilters(filterDefinitions.Select(fd => new IXVARO.EdaData.Filtering.FilterDefinition() { Id = fd.ID }));
        }

        public IEnumerable<IDateRangeFilterDefinition> GetAllDateRangeFilters()
        {
            // Only definitions whose FilterType is exactly "DateRangeFilter" are kept. The Where
            // and Select are deferred, so filtering and wrapping happen as the caller enumerates.
            return EdaCase.FiltersModel.Filters.DateRangeFilter.GetFilterDefinitions()
                .Where(fd => fd.FilterType == "DateRangeFilter")
                .Select(fd => new DateRangeFilterDefinition() { ID = fd.Id, StartDate = fd.StartDate, EndDate = fd.EndDate, IncludeItems = fd.IncludeItems });
        }
    }
}
