/*
 * Reads and writes saved-search rows and their stored results through parameterised SQL built on
 * the shared QueryExecutor. Each method builds one command in a chain: choose the result shape
 * (scalar, collection or nothing), set the SQL text, bind parameters, then Execute. Full
 * SavedSearch rows all pass through ParseSavedSearch, and name-and-term projections pass through
 * ParseSavedSearchName, so every SELECT or OUTPUT list feeding them must keep supplying each
 * column they read. Status is stored as the enum's name string, and most queries skip rows whose
 * Status is Deleted. Methods taking id lists bind them as a table parameter and run no query when
 * the list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Search;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Holds no state besides the executor, so each call is its own database round trip and nothing
    /// is cached between calls.
    /// </summary>
    internal sealed class SavedSearchRepository : ISavedSearchRepository
    {
        /// <summary>
        /// Builder factory that every method starts its command from.
        /// </summary>
        private readonly QueryExecutor Qex;

        /// <summary>
        /// Internal, so instances come from code in this assembly that supplies the executor; the
        /// argument is stored as given, with no null check.
        /// </summary>
        internal SavedSearchRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        private const string SavedSearchFieldsAliased = @"ss.[ID], ss.[Name], ss.[Status], ss.[SearchTerm], ss.[LastEdited], ss.[LastEditedTerm], ss.[LastExecuted], ss.[ResultCount], ss.[UniqueFamilyResultCount], ss.[Size]
, ss.[FamilySize], ss.[Errors], ss.[StartDate], ss.[EndDate], ss.[IsTagsFilterEnabled], ss.[IsImportSessionFilterEnabled], ss.[IsCustodianFilterEnabled], ss.[IsFileFilterEnabled], ss.[IsFolderFilterEnabled], ss.[IsExportFilterEnabled]
, ss.[IsOtherSearchFilterEnabled], ss.[SearchGroupId]";

        /// <summary>
        /// Maps one reader row to a SavedSearch by column name, so any query handed to it must
        /// select all of these columns, including the nullable ones read through the Nullable
        /// helpers. Status is parsed back from the same enum name string that the writers store
        /// with ToString.
        /// </summary>
        private static readonly ResultParser<SavedSearch> ParseSavedSearch = (DbDataReader r) =>
        {
            // Both change flags are set to false, so an object just read from the database starts
            // with no recorded name or term change.
            return new SavedSearch
            {
                StartDate = r.GetDateTimeNullable("StartDate"),
                EndDate = r.GetDateTimeNullable("EndDate"),
                IsTagsFilterEnabled = r.GetBoolean("IsTagsFilterEnabled"),
                IsImportSessionFilterEnabled = r.GetBoolean("IsImportSessionFilterEnabled"),
                IsCustodianFilterEnabled = r.GetBoolean("IsCustodianFilterEnabled"),
                IsFileFilterEnabled = r.GetBoolean("IsFileFilterEnabled"),
                IsFolderFilterEnabled = r.GetBoolean("IsFolderFilterEnabled"),
                IsExportFilterEnabled = r.GetBoolean("IsExportFilterEnabled"),
                IsOtherSearchFilterEnabled = r.GetBoolean("IsOtherSearchFilterEnabled"),
                SearchTerm = r.GetString("SearchTerm"),
                Name = r.GetString("Name"),
                ID = r.GetInt32("ID"),
                LastExecuted = r.GetDateTimeNullable("LastExecuted"),
                ResultCount = r.GetInt32Nullable("ResultCount"),
                UniqueFamilyResultCount = r.GetInt32("UniqueFamilyResultCount"),
                Size = r.GetInt64("Size"),
                FamilySize = r.GetInt64("FamilySize"),
                Errors = r.GetString("Errors"),
                SearchGroupId = r.GetInt32Nullable("SearchGroupId"),
                LastEdited = r.GetDateTimeNullable("LastEdited"),
                LastEditedTerm = r.GetDateTimeNullable("LastEditedTerm"),
                Status = r.GetEnumFromString<SavedSearchState>("Status"),
                SearchNameChanged = false,
                SearchTermChanged = false,
            };
        };

        // ISavedSearchRepository
        public SavedSearch AddSavedSearch(SavedSearch newSearch)
        {
            // Inserts every column except ID and uses OUTPUT INSERTED to return the stored row in
            // the same statement. The returned object therefore carries the ID the database
            // produced for the row, and any ID already set on newSearch is ignored. The OUTPUT
            // list must stay in step with ParseSavedSearch, which reads each of its columns by
            // name.
            return Qex.ReturnsScalar<SavedSearch>(ParseSavedSearch)
                .WithText(
@"
INSERT INTO [dbo].[SavedSearches]
([Name], [Status], [SearchTerm], [LastEdited], [LastEditedTerm], [LastExecuted], [ResultCount], [UniqueFamilyResultCount], [Size], [FamilySize], [Errors], [StartDate], 
[EndDate], [IsTagsFilterEnabled], [IsImportSessionFilterEnabled], [IsCustodianFilterEnabled], [IsFileFilterEnabled], [IsFolderFilterEnabled], [IsExportFilterEnabled], [IsOtherSearchFilterEnabled], [SearchGroupId])

OUTPUT INSERTED.[ID], INSERTED.[Name], INSERTED.[Status], INSERTED.[SearchTerm], INSERTED.[LastEdited], INSERTED.[LastEditedTerm], INSERTED.[LastExecuted], INSERTED.[ResultCount], 
INSERTED.[UniqueFamilyResultCount], INSERTED.[Size], INSERTED.[FamilySize], INSERTED.[Errors], INSERTED.[StartDate], INSERTED.[EndDate], INSERTED.[IsTagsFilterEnabled], 
INSERTED.[IsImportSessionFilterEnabled], INSERTED.[IsCustodianFilterEnabled], INSERTED.[IsFileFilterEnabled], INSERTED.[IsFolderFilterEnabled], INSERTED.[IsExportFilterEnabled], INSERTED.[IsOtherSearchFilterEnabled], INSERTED.[SearchGroupId]

VALUES

(@name, @status, @searchTerm, @lastEdited, @lastEditedTerm, @lastExecuted, @resultCount, @uniqueFamilyResultCount, @size, @familySize, @errors, @startDate, 
@endDate, @isTagsFilterEnabled, @isImportSessionFilterEnabled, @isCustodianFilterEnabled, @isFileFilterEnabled, @isFolderFilterEnabled, @isExportFilterEnabled, @isOtherSearchFilterEnabled, @searchGroupId)
")
                .AddStringParameter("@name", newSearch.Name)
                .AddStringParameter("@status", newSearch.Status.ToString())
                .AddStringParameter("@searchTerm", newSearch.SearchTerm)
                .AddDateTimeNullableParameter("@lastEdited", newSearch.LastEdited)
                .AddDateTimeNullableParameter("@lastEditedTerm", newSearch.LastEditedTerm)
                .AddDateTimeNullableParameter("@lastExecuted", newSearch.LastExecuted)
                .AddIntNullableParameter("@resultCount", newSearch.ResultCount)
                .AddIntParameter("@uniqueFamilyResultCount", newSearch.UniqueFamilyResultCount)
                .AddLongParameter("@size", newSearch.Size)
                .AddLongParameter("@familySize", newSearch.FamilySize)
                .AddStringParameter("@errors", newSearch.Errors)
                .AddDateTimeNullableParameter("@startDate", newSearch.StartDate)
                .AddDateTimeNullableParameter("@endDate", newSearch.EndDate)
                .AddBoolParameter("@isTagsFilterEnabled", newSearch.IsTagsFilterEnabled)
                .AddBoolParameter("@isImportSessionFilterEnabled", newSearch.IsImportSessionFilterEnabled)
                .AddBoolParameter("@isCustodianFilterEnabled", newSearch.IsCustodianFilterEnabled)
                .AddBoolParameter("@isFileFilterEnabled", newSearch.IsFileFilterEnabled)
                .AddBoolParameter("@isFolderFilterEnabled", newSearch.IsFolderFilterEnabled)
                .AddBoolParameter("@isExportFilterEnabled", newSearch.IsExportFilterEnabled)
                .AddBoolParameter("@isOtherSearchFilterEnabled", newSearch.IsOtherSearchFilterEnabled)
                .AddIntNullableParameter("@searchGroupId", newSearch.SearchGroupId)
                .Execute();
        }

        /// <summary>
        /// Returns every search whose Status is anything other than Deleted, in whatever order the
        /// database yields, because there is no ORDER BY.
        /// </summary>
        public ICollection<SavedSearch> GetAllSavedSearches()
        {
            return Qex.ReturnsCollection<SavedSearch>(ParseSavedSearch)
                .WithText(
                    @"
SELECT ss.[ID], ss.[Name], ss.[Status], ss.[SearchTerm], ss.[LastEdited], ss.[LastEditedTerm], ss.[LastExecuted], ss.[ResultCount], ss.[UniqueFamilyResultCount], ss.[Size]
, ss.[FamilySize], ss.[Errors], ss.[StartDate], ss.[EndDate], ss.[IsTagsFilterEnabled], ss.[IsImportSessionFilterEnabled], ss.[IsCustodianFilterEnabled], ss.[IsFileFilterEnabled], ss.[IsFolderFilterEnabled], ss.[IsExportFilterEnabled]
, ss.[IsOtherSearchFilterEnabled], ss.[SearchGroupId]
FROM [dbo].[SavedSearches] ss
WHERE ss.[Status] <> @status
")
                .AddStringParameter("@status", SavedSearchState.Deleted.ToString())
                .Execute();
        }

        /// <summary>
        /// Reads result rows for one search with no status check, so hits of a search marked
        /// Deleted are returned too; an id with no results gives an empty collection.
        /// </summary>
        public ICollection<int> GetInventoryIdSearchResults(int searchId)
        {
            return Qex.ReturnsCollection<int>()
                .WithText(
@"
SELECT [InventoryItemID]
FROM [dbo].[SavedSearchResults]
WHERE [SavedSearchID] = @searchId
")
                .AddIntParameter("@searchId", searchId)
                .Execute();
        }

        /// <summary>
        /// Union of inventory item ids across the given searches, skipping searches marked Deleted.
        /// DISTINCT collapses an item hit by several searches: if searches 1 and 2 hit items {5,6}
        /// and {6,7}, the result is {5,6,7}.
        /// </summary>
        public ICollection<int> GetInventoryIdsFromSearchesResults(IEnumerable<int> searchIds)
        {
            // No query is run when IsNullOrEmpty reports the list as null or empty; the caller
            // gets a new empty List instead.
            if (searchIds.IsNullOrEmpty())
                return new List<int>();

            // The SQL joins @savedSearchIds as a table with a Value column, so AddIntListParameter
            // has to bind the ids in that shape.
            return Qex.ReturnsCollection<int>()
                .WithText(
@"
SELECT DISTINCT ssr.[InventoryItemID]
FROM [dbo].[SavedSearchResults] ssr
INNER JOIN @savedSearchIds ids ON ids.[Value] = ssr.[SavedSearchId]
INNER JOIN [dbo].[SavedSearches] ss ON ss.[ID] = ssr.[SavedSearchId]
WHERE ss.[Status] != @status
")
                .AddIntListParameter("@savedSearchIds", searchIds)
                .AddStringParameter("@status", SavedSearchState.Deleted.ToString())
                .Execute();
        }

        /// <summary>
        /// Returns one size-and-count record per result row of the search, joined to its inventory
        /// item, with no DISTINCT and no status check.
        /// </summary>
        public ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearch(int searchId)
        {
            // Unlike the multi-search method below, this parser also reads FamilyCount.
            return Qex.ReturnsCollection((DbDataReader r) => new InventoryItemSizeAndCounts()
                {
                    InventoryId = r.GetInt32("Id"),
                    CustodianID = r.GetInt32("CustodianId"),
                    FamilyPid = r.GetInt32("FamilyPid"),
                    Size = r.GetInt64("Size"),
                    FamilyCount = r.GetInt32("FamilyCount"),
                    FamilySize = r.GetInt64("FamilySize")
                })
                .WithText(
@"
SELECT ii.[Id], ii.[CustodianId], ii.[FamilyPid], ii.[Size], ii.[FamilyCount], ii.[FamilySize] 
FROM [dbo].[SavedSearchResults] ssr
INNER JOIN [dbo].[InventoryItems] ii ON ssr.[InventoryItemID] = ii.[Id]
WHERE ssr.[SavedSearchID] = @searchId
")
                .AddIntParameter("@searchId", searchId)
                .Execute();
        }

        /// <summary>
        /// Takes the union of items hit by the given non-Deleted searches and keeps only those
        /// belonging to one custodian. DISTINCT over the selected columns returns an item once even
        /// when several searches hit it.
        /// </summary>
        public ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearches(int custodianId, IEnumerable<int> searchIds)
        {
            if (searchIds.IsNullOrEmpty())
                return new List<InventoryItemSizeAndCounts>();

            // FamilyCount is neither selected nor set here, so these records keep that property's
            // default value.
            return Qex.ReturnsCollection((DbDataReader r) => new InventoryItemSizeAndCounts()
                {
                    InventoryId = r.GetInt32("Id"),
                    CustodianID = r.GetInt32("CustodianId"),
                    FamilyPid = r.GetInt32("FamilyPid"),
                    Size = r.GetInt64("Size"),
                    FamilySize = r.GetInt64("FamilySize")
                })
                .WithText(
@"
SELECT DISTINCT ii.[Id], ii.[CustodianId], ii.[FamilyPid], ii.[Size], ii.[FamilySize] 
FROM [dbo].[SavedSearchResults] ssr
INNER JOIN @savedSearchIds ids ON ids.[Value] = ssr.[SavedSearchId]
INNER JOIN [dbo].[InventoryItems] ii ON ssr.[InventoryItemID] = ii.[Id]
INNER JOIN [dbo].[SavedSearches] ss ON ss.[ID] = ssr.[SavedSearchId]
WHERE ss.[Status] != @status AND ii.[CustodianId] = @custodianId
")
                .AddIntParameter("@custodianId", custodianId)
                .AddIntListParameter("@savedSearchIds", searchIds)
                .AddStringParameter("@status", SavedSearchState.Deleted.ToString())
                .Execute();
        }

        /// <summary>
        /// Returns searches whose Status is exactly Pending, matching by equality rather than by
        /// excluding Deleted as most readers here do.
        /// </summary>
        public ICollection<SavedSearch> GetPendingSearches()
        {
            return Qex.ReturnsCollection(ParseSavedSearch)
                .WithText(
@"
SELECT ss.[ID], ss.[Name], ss.[Status], ss.[SearchTerm], ss.[LastEdited], ss.[LastEditedTerm], ss.[LastExecuted], ss.[ResultCount], ss.[UniqueFamilyResultCount], ss.[Size]
, ss.[FamilySize], ss.[Errors], ss.[StartDate], ss.[EndDate], ss.[IsTagsFilterEnabled], ss.[IsImportSessionFilterEnabled], ss.[IsCustodianFilterEnabled], ss.[IsFileFilterEnabled], ss.[IsFolderFilterEnabled], ss.[IsExportFilterEnabled]
, ss.[IsOtherSearchFilterEnabled], ss.[SearchGroupId]
FROM [dbo].[SavedSearches] ss
WHERE ss.[Status] = @status
")
                .AddStringParameter("@status", SavedSearchState.Pending.ToString())
                .Execute();
        }

        /// <summary>
        /// Fetches one search by id unless it is marked Deleted; UpdateSavedSearch calls it to
        /// return the row after writing.
        /// </summary>
        public SavedSearch GetSavedSearch(int searchId)
        {
            return Qex.ReturnsScalar(ParseSavedSearch)
                .WithText(
@"
SELECT ss.[ID], ss.[Name], ss.[Status], ss.[SearchTerm], ss.[LastEdited], ss.[LastEditedTerm], ss.[LastExecuted], ss.[ResultCount], ss.[UniqueFamilyResultCount], ss.[Size]
, ss.[FamilySize], ss.[Errors], ss.[StartDate], ss.[EndDate], ss.[IsTagsFilterEnabled], ss.[IsImportSessionFilterEnabled], ss.[IsCustodianFilterEnabled], ss.[IsFileFilterEnabled], ss.[IsFolderFilterEnabled], ss.[IsExportFilterEnabled]
, ss.[IsOtherSearchFilterEnabled], ss.[SearchGroupId]
FROM [dbo].[SavedSearches] ss
WHERE ss.[ID] = @searchId AND ss.[Status] <> @status
")
                .AddIntParameter("@searchId", searchId)
                .AddStringParameter("@status", SavedSearchState.Deleted.ToString())
                .Execute();
        }

        /// <summary>
        /// Finds Completed searches that have a Tag filter whose FilterID is either the given tag
        /// or -1; for tagId 7 it matches filters with FilterID 7 or -1. A search with several
        /// matching filter rows appears once per matching row, because the join has no DISTINCT.
        /// </summary>
        public ICollection<SavedSearch> GetSavedSearchesForTagFilter(int tagId)
        {
            return Qex.ReturnsCollection(ParseSavedSearch)
                .WithText(
@"
SELECT ss.[ID], ss.[Name], ss.[Status], ss.[SearchTerm], ss.[LastEdited], ss.[LastEditedTerm], ss.[LastExecuted], ss.[ResultCount], ss.[UniqueFamilyResultCount], ss.[Size]
, ss.[FamilySize], ss.[Errors], ss.[StartDate], ss.[EndDate], ss.[IsTagsFilterEnabled], ss.[IsImportSessionFilterEnabled], ss.[IsCustodianFilterEnabled], ss.[IsFileFilterEnabled], ss.[IsFolderFilterEnabled], ss.[IsExportFilterEnabled]
, ss.[IsOtherSearchFilterEnabled], ss.[SearchGroupId]
FROM [dbo].[SavedSearches] ss
INNER JOIN [dbo].[SavedSearchFilters] ssf ON ssf.[SavedSearchID] = ss.[ID]
WHERE ssf.[FilterType] = @filterType
    AND (ssf.[FilterID] IN (@tagId, @untaggedTagId))
    AND ss.[Status] = @completeStatus
")
                .AddStringParameter("@filterType", SavedSearchFilterType.Tag.ToString())
                .AddIntParameter("@tagId", tagId)
                .AddIntParameter("@untaggedTagId", -1)
                .AddStringParameter("@completeStatus", SavedSearchState.Completed.ToString())
                .Execute();
        }

        /// <summary>
        /// Keeps only those given ids that have a row not marked Deleted. Ids with no row drop out,
        /// and an id repeated in the input appears once per occurrence, because the table parameter
        /// is joined directly.
        /// </summary>
        public ICollection<int> GetSearchIdsForUndeletedSearches(IEnumerable<int> searchIds)
        {
            if (searchIds.IsNullOrEmpty())
                return new List<int>();

            return Qex.ReturnsCollection<int>()
                .WithText(
@"
SELECT ss.[ID]
FROM [dbo].[SavedSearches] ss
INNER JOIN @searchIds ids ON ids.[Value] = ss.[ID]
WHERE ss.[Status] <> @status
")
                .AddStringParameter("@status", SavedSearchState.Deleted.ToString())
                .AddIntListParameter("@searchIds", searchIds)
                .Execute();
        }

        /// <summary>
        /// Lists id, name and term for every search in exactly the given state; passing Deleted
        /// returns the searches that GetUndeletedSearchNames leaves out.
        /// </summary>
        public ICollection<SavedSearchName> GetSearchNamesForState(SavedSearchState searchState)
        {
            return Qex.ReturnsCollection(ParseSavedSearchName)
                .WithText(
@"
SELECT [ID], [Name], [SearchTerm]
FROM [dbo].[SavedSearches]
WHERE [Status] = @status
")
                .AddStringParameter("@status", searchState.ToString())
                .Execute();
        }

        /// <summary>
        /// Returns names and terms for the given ids whatever their Status, so searches marked
        /// Deleted are included; ids with no row are dropped.
        /// </summary>
        public ICollection<SavedSearchName> GetSearchTerms(IEnumerable<int> searchIds)
        {
            if (searchIds.IsNullOrEmpty())
                return new List<SavedSearchName>();

            return Qex.ReturnsCollection(ParseSavedSearchName)
                .WithText(
@"
SELECT ss.[ID], ss.[Name], ss.[SearchTerm]
FROM [dbo].[SavedSearches] ss
INNER JOIN @searchIds ids ON ids.[Value] = ss.[ID]
")
                .AddIntListParameter("@searchIds", searchIds)
                .Execute();
        }

        /// <summary>
        /// Returns those given searches whose Status is anything but Completed, so Pending and
        /// Deleted searches both count as uncompleted here.
        /// </summary>
        public ICollection<SavedSearch> GetUncompletedSavedSearches(IEnumerable<int> searchIds)
        {
            if (searchIds.IsNullOrEmpty())
                return new List<SavedSearch>();

            return Qex.ReturnsCollection(ParseSavedSearch)
                .WithText(
@"
SELECT ss.[ID], ss.[Name], ss.[Status], ss.[SearchTerm], ss.[LastEdited], ss.[LastEditedTerm], ss.[LastExecuted], ss.[ResultCount], ss.[UniqueFamilyResultCount], ss.[Size]
, ss.[FamilySize], ss.[Errors], ss.[StartDate], ss.[EndDate], ss.[IsTagsFilterEnabled], ss.[IsImportSessionFilterEnabled], ss.[IsCustodianFilterEnabled], ss.[IsFileFilterEnabled], ss.[IsFolderFilterEnabled], ss.[IsExportFilterEnabled]
, ss.[IsOtherSearchFilterEnabled], ss.[SearchGroupId]
FROM [dbo].[SavedSearches] ss
INNER JOIN @searchIds ids ON ids.[Value] = ss.[ID]
WHERE ss.[Status] <> @status
")
                .AddStringParameter("@status", SavedSearchState.Completed.ToString())
                .AddIntListParameter("@searchIds", searchIds)
                .Execute();
        }

        /// <summary>
        /// Same projection as GetSearchNamesForState, but over every state except Deleted.
        /// </summary>
        public ICollection<SavedSearchName> GetUndeletedSearchNames()
        {
            return Qex.ReturnsCollection(ParseSavedSearchName)
                .WithText(
@"
SELECT [ID], [Name], [SearchTerm]
FROM [dbo].[SavedSearches]
WHERE [Status] <> @status
")
                .AddStringParameter("@status", SavedSearchState.Deleted.ToString())
                .Execute();
        }

        /// <summary>
        /// Counts each inventory item once across all searches not marked Deleted: if one search
        /// hits items {1,2} and another hits {2,3}, the result is 3, not 4.
        /// </summary>
        public int GetUniqueHitCount()
        {
            return Qex.ReturnsScalar<int>()
                .WithText(
@"
SELECT COUNT( DISTINCT ssr.[InventoryItemID] )
FROM [dbo].[SavedSearchResults] ssr
INNER JOIN [dbo].[SavedSearches] ss ON ss.[ID] = ssr.[SavedSearchId]
WHERE ss.[Status] != @status
")
                .AddStringParameter("@status", SavedSearchState.Deleted.ToString())
                .Execute();
        }

        /// <summary>
        /// Like GetInventoryIdsFromSearchesResults but without the status join, so results of
        /// searches marked Deleted are included.
        /// </summary>
        public ICollection<int> GetUniqueInventoryIdsForSearches(IEnumerable<int> savedSearchIds)
        {
            if (savedSearchIds.IsNullOrEmpty())
                return new List<int>();

            return Qex.ReturnsCollection<int>()
                .WithText(
@"
SELECT DISTINCT(ssr.[InventoryItemId]) 
FROM [dbo].[SavedSearchResults] ssr
JOIN @Ids [ids]
    ON ssr.[SavedSearchId] = [ids].[Value]
")
                .AddIntListParameter("@Ids", savedSearchIds)
                .Execute();
        }

        /// <summary>
        /// Overwrites every column of the search row from updatedSavedSearch in one batch command.
        /// When searchFilters has entries, the same batch also replaces that search's filter rows
        /// with them; with an empty searchFilters the existing filter rows are left as they are.
        /// The row is then read back. searchFilters must not be null, since it is enumerated and
        /// its Count is read.
        /// </summary>
        public SavedSearch UpdateSavedSearch(SavedSearch updatedSavedSearch, ICollection<SavedSearchFilter> searchFilters)
        {
            /* Update Saved Search */
            var cmd = Qex.ReturnsNothing()
                .AddIntParameter("@ID", updatedSavedSearch.ID)
                .AddStringParameter("@Name", updatedSavedSearch.Name)
                .AddStringParameter("@Status", updatedSavedSearch.Status.ToString())
                .AddStringParameter("@SearchTerm", updatedSavedSearch.SearchTerm)
                .AddDateTimeNullableParameter("@LastEdited", updatedSavedSearch.LastEdited)
                .AddDateTimeNullableParameter("@LastEditedTerm", updatedSavedSearch.LastEditedTerm)
                .AddDateTimeNullableParameter("@LastExecuted", updatedSavedSearch.LastExecuted)
                .AddIntNullableParameter("@ResultCount", updatedSavedSearch.ResultCount)
                .AddIntParameter("@UniqueResultCount", 0)
                .AddIntParameter("@UniqueFamilyResultCount", updatedSavedSearch.UniqueFamilyResultCount)
                .AddLongParameter("@Size", updatedSavedSearch.Size)
                .AddLongParameter("@FamilySize", updatedSavedSearch.FamilySize)
                .AddStringParameter("@Errors", updatedSavedSearch.Errors)
                .AddDateTimeNullableParameter("@StartDate", updatedSavedSearch.StartDate)
                .AddDateTimeNullableParameter("@EndDate", updatedSavedSearch.EndDate)
                .AddBoolParameter("@IsTagsFilterEnabled", updatedSavedSearch.IsTagsFilterEnabled)
                .AddBoolParameter("@IsCustodianFilterEnabled", updatedSavedSearch.IsCustodianFilterEnabled)
                .AddBoolParameter("@IsFileFilterEnabled", updatedSavedSearch.IsFileFilterEnabled)
                .AddBoolParameter("@IsFolderFilterEnabled", updatedSavedSearch.IsFolderFilterEnabled)
                .AddBoolParameter("@IsImportSessionFilterEnabled", updatedSavedSearch.IsImportSessionFilterEnabled)
                .AddBoolParameter("@IsExportFilterEnabled", updatedSavedSearch.IsExportFilterEnabled)
                .AddBoolParameter("@IsOtherSearchFilterEnabled", updatedSavedSearch.IsOtherSearchFilterEnabled)
                .AddIntNullableParameter("@SearchGroupId", updatedSavedSearch.SearchGroupId);

            // Collects one VALUES tuple per filter; the tuples are joined later into a single
            // multi-row INSERT.
            var valuesList = new List<string>();
    
            /* Insert new Saved Search Filters */
            int number = 0;
            // Each filter gets its own numbered parameter names, so many rows can share one
            // command; every row reuses @ID as its SavedSearchID.
            foreach (SavedSearchFilter filter in searchFilters)
            {
                // A running counter keeps the names unique: the first filter uses suffix 0, the
                // second 1, and so on.
                var suffix = number.ToString();
                // For the second filter this yields (@ID, @filterType1, @filterId1, @label1,
                // @includeFulterResults1). These names must match the parameters added just below
                // exactly.
                var rowTuple = $"(@ID, @filterType{suffix}, @filterId{suffix}, @label{suffix}, @includeFulterResults{suffix})";
                valuesList.Add(rowTuple);
                // FilterType is stored as its enum name, the same way Status is.
                cmd = cmd
                    .AddStringParameter("@filterType" + suffix, filter.FilterType.ToString())
                    .AddIntParameter("@filterId" + suffix, filter.FilterId)
                    .AddStringParameter("@label" + suffix, filter.Label)
                    .AddBoolParameter("@includeFulterResults" + suffix, filter.IncludeFilterResults);
                number = number + 1;
            }

            // With two filters the text is the two tuples separated by a comma and a newline,
            // forming the VALUES list appended to the INSERT.
            string sqlString = string.Join("," + Environment.NewLine, valuesList);

            // Count picks the statement. The empty case runs only the UPDATE, because an INSERT
            // with an empty VALUES list would not be valid SQL. The non-empty case runs UPDATE,
            // then DELETE of the old filter rows, then INSERT of the new ones; in this order the
            // fresh rows are not removed. UniqueResultCount is written as 0 in both cases.
            string text = searchFilters.Count == 0
                ? @"
UPDATE [dbo].[SavedSearches]
SET
[Name] = @Name,
[Status] = @Status,
[SearchTerm] = @SearchTerm,
[LastEdited] = @LastEdited,
[LastEditedTerm] = @LastEditedTerm,
[LastExecuted] = @LastExecuted,
[ResultCount] = @ResultCount,
[UniqueResultCount] = @UniqueResultCount,
[UniqueFamilyResultCount] = @UniqueFamilyResultCount,
[Size] = @Size,
[FamilySize] = @FamilySize,
[Errors] = @Errors,
[StartDate] = @StartDate,
[EndDate] = @EndDate,
[IsTagsFilterEnabled] = @IsTagsFilterEnabled,
[IsCustodianFilterEnabled] = @IsCustodianFilterEnabled,
[IsFileFilterEnabled] = @IsFileFilterEnabled,
[IsFolderFilterEnabled] = @IsFolderFilterEnabled,
[IsImportSessionFilterEnabled] = @IsImportSessionFilterEnabled,
[IsExportFilterEnabled] = @IsExportFilterEnabled,
[IsOtherSearchFilterEnabled] = @IsOtherSearchFilterEnabled,
[SearchGroupId] = @SearchGroupId
WHERE ID = @ID;
"
                : @"
UPDATE [dbo].[SavedSearches]
SET
[Name] = @Name,
[Status] = @Status,
[SearchTerm] = @SearchTerm,
[LastEdited] = @LastEdited,
[LastEditedTerm] = @LastEditedTerm,
[LastExecuted] = @LastExecuted,
[ResultCount] = @ResultCount,
[UniqueResultCount] = @UniqueResultCount,
[UniqueFamilyResultCount] = @UniqueFamilyResultCount,
[Size] = @Size,
[FamilySize] = @FamilySize,
[Errors] = @Errors,
[StartDate] = @StartDate,
[EndDate] = @EndDate,
[IsTagsFilterEnabled] = @IsTagsFilterEnabled,
[IsCustodianFilterEnabled] = @IsCustodianFilterEnabled,
[IsFileFilterEnabled] = @IsFileFilterEnabled,
[IsFolderFilterEnabled] = @IsFolderFilterEnabled,
[IsImportSessionFilterEnabled] = @IsImportSessionFilterEnabled,
[IsExportFilterEnabled] = @IsExportFilterEnabled,
[IsOtherSearchFilterEnabled] = @IsOtherSearchFilterEnabled,
[SearchGroupId] = @SearchGroupId
WHERE ID = @ID;

DELETE FROM [dbo].[SavedSearchFilters] WHERE [SavedSearchID] = @ID;
INSERT INTO [dbo].[SavedSearchFilters] 
([SavedSearchID], [FilterType], [FilterID], [Label], [IncludeFilterResults]) VALUES 
" + sqlString;
            // Parameters were bound before the text was known; WithText attaches the chosen SQL to
            // that builder just before it runs.
            cmd.WithText(text).Execute();
            // Reading back returns the row as stored rather than the input object; if the update
            // set Status to Deleted, the filter in GetSavedSearch matches no row.
            return GetSavedSearch(updatedSavedSearch.ID);
        }

        /// <summary>
        /// Maps the three-column ID, Name, SearchTerm projection used by the name and term readers.
        /// </summary>
        private static readonly ResultParser<SavedSearchName> ParseSavedSearchName = (DbDataReader r) =>
        {
            return new SavedSearchName
            {
                Id = r.GetInt32("ID"),
                Name = r.GetString("Name"),
                SearchTerm = r.GetString("SearchTerm")
            };
        };
    }
}
