/*
 * Reads and writes rows of the SavedSearchFilters table through one shared query executor, turning
 * every selected row into a SavedSearchFilter with a single parser. The read methods run
 * parameterized SELECTs over the same column list. The methods that take many saved search ids
 * join an int-list parameter and return an empty list without querying when no ids are given.
 * SetFilters replaces one filter type for a saved search: it reads the existing rows of that type,
 * deletes them by ID, then inserts the included and excluded ids as two batched inserts. Label
 * updates and inserts each send a single command whose parameters are numbered per row.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class SavedSearchFilterRepository : ISavedSearchFilterRepository
    {
        private readonly QueryExecutor Qex;
        /// <summary>
        /// Column list shared by every SELECT here; each name must match a column that
        /// ParseSavedSearchFilter reads by name.
        /// </summary>
        private const string SavedSearchFilterFieldsAliased = "ssf.[ID], ssf.[SavedSearchID], ssf.[FilterType], ssf.[FilterID], ssf.[Label], ssf.[IncludeFilterResults]";

        internal SavedSearchFilterRepository(QueryExecutor qex)
        {
            this.Qex = qex;
        }

        public ICollection<SavedSearchFilter> GetAllSearchFilters()
        {
            return this.Qex
                .ReturnsCollection(ParseSavedSearchFilter)
                .WithText($@"
SELECT {SavedSearchFilterFieldsAliased}
FROM [dbo].[SavedSearchFilters] ssf
")
                .Execute();
        }

        public ICollection<SavedSearchFilter> GetFiltersForSavedSearchIdsAndByType(SavedSearchFilterType filterType, IEnumerable<int> savedSearchIds)
        {
            // Returns an empty list when there are no ids, so no query is sent.
            if (savedSearchIds.IsNullOrEmpty())
            {
                return new List<SavedSearchFilter>();
            }

            return this.Qex
                .ReturnsCollection(ParseSavedSearchFilter)
                .WithText($@"
SELECT {SavedSearchFilterFieldsAliased}
FROM [dbo].[SavedSearchFilters] ssf
INNER JOIN @savedSearchIds ids ON ids.[Value] = ssf.[SavedSearchID]
WHERE ssf.[FilterType] = @filterType
")
                .AddStringParameter("@filterType", filterType.ToString())
                .AddIntListParameter("@savedSearchIds", savedSearchIds)
                .Execute();
        }

        public ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearch(int savedSearchId)
        {
            return this.Qex
                .ReturnsCollection(ParseSavedSearchFilter)
                .WithText($@"
SELECT {SavedSearchFilterFieldsAliased}
FROM [dbo].[SavedSearchFilters] ssf
WHERE ssf.[SavedSearchID] = @savedSearchId
")
                .AddIntParameter("@savedSearchId", savedSearchId)
                .Execute();
        }

        /// <summary>
        /// Same as GetSearchFiltersForSavedSearch, narrowed to one filter type; SetFilters uses it
        /// to find the rows it will replace.
        /// </summary>
        public ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearchByType(int savedSearchId, SavedSearchFilterType savedSearchFiltertype)
        {
            return this.Qex
                .ReturnsCollection(ParseSavedSearchFilter)
                .WithText($@"
SELECT {SavedSearchFilterFieldsAliased}
FROM [dbo].[SavedSearchFilters] ssf
WHERE ssf.[SavedSearchID] = @savedSearchId AND [FilterType] = @filterType
")
                .AddIntParameter("@savedSearchId", savedSearchId)
                .AddStringParameter("@filterType", savedSearchFiltertype.ToString())
                .Execute();
        }

        public ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearches(IEnumerable<int> savedSearchIds)
        {
            if (savedSearchIds.IsNullOrEmpty())
            {
                return new List<SavedSearchFilter>();
            }

            return this.Qex
                .ReturnsCollection(ParseSavedSearchFilter)
                .WithText($@"
SELECT {SavedSearchFilterFieldsAliased}
FROM [dbo].[SavedSearchFilters] ssf
INNER JOIN @savedSearchIds ids ON ids.[Value] = ssf.[SavedSearchID]
")
                .AddIntListParameter("@savedSearchIds", savedSearchIds)
                .Execute();
        }

        public void SetFilters(int savedSearchId, SavedSearchFilterType savedSearchFiltertype, IEnumerable<int> includedFilterIds, IEnumerable<int> excludedFilterIds)
        {
            // Only rows of this filter type are fetched, so filters of other types on the same
            // saved search are never deleted.
            var existingFilters = GetSearchFiltersForSavedSearchByType(savedSearchId, savedSearchFiltertype);

            // If there are no new filters and no existing filters, then there is no work to do.
            if (!includedFilterIds.Any() && !excludedFilterIds.Any() && !existingFilters.Any())
            {
                return;
            }

            // Remove all of the existing filters of this type.
            this.RemoveFilters(existingFilters.Select(x => x.Id));

            // Insert the new included filters
            this.AddFiltersToSearch(savedSearchId, savedSearchFiltertype, true, includedFilterIds);

            // Insert the new excluded filters
            this.AddFiltersToSearch(savedSearchId, savedSearchFiltertype, false, excludedFilterIds);
        }

        public void UpdateFiltersLabel(IEnumerable<SavedSearchFilter> filtersToUpdate)
        {
            if (filtersToUpdate.IsNullOrEmpty())
            {
                return;
            }

            // Parameters are added to this one executor inside the loop, and the text is attached
            // only after all statements are built.
            var executor = this.Qex.ReturnsNothing();
            var updateQueries = new List<string>();
            int paramIndex = 0;

            foreach (var filterToUpdate in filtersToUpdate)
            {
                // For two filters the loop adds @label0/@id0 and @label1/@id1 and sends two UPDATE
                // statements, joined by newlines, as one command.
                string currentParam = paramIndex.ToString();
                string query = $@"UPDATE [dbo].[SavedSearchFilters] SET [Label] = @label{currentParam} WHERE [ID] = @id{currentParam};";

                updateQueries.Add(query);
                executor
                    .AddStringParameter("@label" + currentParam, filterToUpdate.Label)
                    .AddIntParameter("@id" + currentParam, filterToUpdate.Id);

                paramIndex++;
            }

            var fullQuery = string.Join(System.Environment.NewLine, updateQueries);
            executor
                .WithText(fullQuery)
                .Execute();
        }

        /// <summary>
        /// Builds one filter from the current reader row, reading each column by name.
        /// </summary>
        private static SavedSearchFilter ParseSavedSearchFilter(DbDataReader r)
        {
            return new SavedSearchFilter
            {
                Id = r.GetInt32("ID"),
                SavedSearchId = r.GetInt32("SavedSearchID"),
                FilterType = r.GetEnumFromString<SavedSearchFilterType>("FilterType"),
                FilterId = r.GetInt32("FilterID"),
                Label = r.GetString("Label"),
                IncludeFilterResults = r.GetBoolean("IncludeFilterResults"),
            };
        }

        private void AddFiltersToSearch(int savedSearchId, SavedSearchFilterType savedSearchFiltertype, bool includeResults, IEnumerable<int> filterIdsToAdd)
        {
            // Returns without a command when there are no ids, so an INSERT with an empty VALUES
            // list is never built.
            if (filterIdsToAdd.IsNullOrEmpty())
            {
                return;
            }

            // Parameters shared by all rows are added once, and every VALUES tuple refers to them.
            var nonQueryEx = this.Qex.ReturnsNothing()
                .AddIntParameter("@savedSearchId", savedSearchId)
                .AddStringParameter("@filterType", savedSearchFiltertype.ToString())
                .AddBoolParameter("@includeFilterResults", includeResults);
            var valuesSqlList = new List<string>();

            // Filter our filters... blindly inserting every time breaks.
            var distinctFilterIdsToAdd = filterIdsToAdd.Distinct();
            int valueClauseIndex = 0;
            foreach (var filterId in distinctFilterIdsToAdd)
            {
                string paramIndex = valueClauseIndex.ToString();
                // New rows get an empty label; UpdateFiltersLabel can set labels afterward by row
                // ID.
                string valueTemplate = $"(@savedSearchId, @filterType, @filterId{paramIndex}, '', @includeFilterResults)";
                valuesSqlList.Add(valueTemplate);

                nonQueryEx.AddIntParameter("@filterId" + paramIndex, filterId);
                valueClauseIndex++;
            }

            // The ids [3, 5] give two tuples using @filterId0 and @filterId1, separated by a comma
            // and a newline, in one multi-row INSERT.
            var valuesSql = string.Join("," + System.Environment.NewLine, valuesSqlList);
            string insertExpression = $@"
INSERT INTO [dbo].[SavedSearchFilters]
([SavedSearchID], [FilterType], [FilterID], [Label], [IncludeFilterResults]) VALUES 
{valuesSql}";

            nonQueryEx
                .WithText(insertExpression)
                .Execute();
        }

        /// <summary>
        /// Deletes by the table's own row ID, not by FilterID; an empty set returns without a
        /// command.
        /// </summary>
        private void RemoveFilters(IEnumerable<int> searchFilterIds)
        {
            if (searchFilterIds.IsNullOrEmpty())
            {
                return;
            }

            this.Qex.ReturnsNothing()
                    .WithText(@"
DELETE FROM [dbo].[SavedSearchFilters]
WHERE [ID] IN (SELECT [Value] FROM @searchFilterIds)
")
                .AddIntListParameter("@searchFilterIds", searchFilterIds)
                .Execute();
        }
    }
}
