/*
 * Stores and reads filter definitions for a case, marks inventory items as filtered or not, and
 * keeps count totals, all by building SQL text for a QueryExecutor. The Add and Update methods
 * write definitions. SetItemsIsFiltered turns them into per-item IsFiltered flags: it seeds a temp
 * table with every filterable item as included, then lets one statement per filter clear the flag.
 * The statistics methods sum matches per definition into FilterDefinitions, and per filter or per
 * case into named CaseCacheItems rows, whose names CreateAndInitializeFiltersForNewCase seeds. The
 * paged queries return family-parent item IDs per filter.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Filtering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// NOTE: No SQL should indicate in any way that it's intended to run against a specific database.
    /// </summary>
    internal sealed class FiltersRepository : IFiltersRepository
    {
        /// <summary>
        /// The only state the repository keeps. Each method starts a new query from it with
        /// ReturnsNothing, ReturnsScalar or ReturnsCollection, then adds text and parameters before
        /// Execute.
        /// </summary>
        private readonly QueryExecutor Qex;
        /// <summary>
        /// Column list shared by every SELECT whose rows go through ParseFilterDefinition. The
        /// parser reads each of these names, so a column dropped here breaks parsing, and a new
        /// column the parser reads must be added here too.
        /// </summary>
        private const string FilterDefinitionColumns = "[ID], [FilterType], [IncludeItems], [Value], [ValueID], [Count], [Size], [StartDate], [EndDate], [RemainingCount], [RemainingSize], [FamilyCount], [FamilySize], [ValueHash]";
        private const string ProcSessJoinClause = "JOIN [dbo].[InventoryItemFilters] IIF ON II.[Id] = IIF.[FamilyPid] AND IIF.[ProcSessId] = @ProcSessId";
        /// <summary>
        /// Marker that is swapped for ProcSessJoinClause or for nothing. It begins with "--", so
        /// wherever it stays unreplaced in SQL text, the server reads it as a line comment.
        /// </summary>
        private const string ProcSessJoinPlaceholder = "--ProcSessJoinClause--";
        /// <summary>
        /// Eight counter suffixes. CreateAndInitializeFiltersForNewCase appends each one to a
        /// filter name to seed cache rows. A name N gives N_ItemsIncludedCount and so on, which
        /// matches the column names the statistics SQL unpivots, so the later upserts update these
        /// seeded rows.
        /// </summary>
        private readonly ICollection<string> FilterCounters =
            new string[]
            {
                "_ItemsExcludedCount",
                "_ItemsExcludedFamilyCount",
                "_ItemsExcludedFamilySize",
                "_ItemsExcludedSize",
                "_ItemsIncludedCount",
                "_ItemsIncludedFamilyCount",
                "_ItemsIncludedFamilySize",
                "_ItemsIncludedSize"
            };
        // IMPORTANT NOTE If new column is added to Filter Definitions: 
        // this SQL uses named columns so that I don't have to update it every time columns are added

        internal FiltersRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        #region Public Methods
        /// <summary>
        /// Stores a date-range definition and returns its new ID through OUTPUT INSERTED.ID.
        /// ValueID is written as -1, the range itself goes into StartDate and EndDate, and Value
        /// holds a readable form of it.
        /// </summary>
        public int AddDateRangeFilter(DateTime? startDate, DateTime? endDate, bool includeItems)
        {
            // Both ends are optional, and a missing end leaves its brackets empty: a start with no
            // end gives "[yyyy-MM-dd]-[]", and two nulls give "[]-[]".
            // UpdateDateRangeFilterDefinition builds the same text, so both paths store Value in
            // one shape.
            string filterValue = $"[{startDate?.ToString("yyyy-MM-dd") ?? ""}]-[{endDate?.ToString("yyyy-MM-dd") ?? ""}]";
            return Qex
                .ReturnsScalar<int>()
                .WithText(@"
INSERT INTO [dbo].[FilterDefinitions] ([FilterType], [StartDate], [EndDate], [Value], [ValueID], [IncludeItems])
OUTPUT INSERTED.ID
VALUES (@FilterName, @StartDate, @EndDate, @FilterValue, @FilterValueID, @IncludeItems)
")
                .AddStringParameter("@FilterName", FilterValues.DateRangeFilter)
                .AddDateTimeNullableParameter("@StartDate", startDate)
                .AddDateTimeNullableParameter("@EndDate", endDate)
                .AddStringParameter("@FilterValue", filterValue)
                .AddIntParameter("@FilterValueID", -1)
                .AddBoolParameter("@IncludeItems", includeItems)
                .Execute();
        }
        /// <summary>
        /// Inserts one definition using only four columns, so the statistics, date and hash columns
        /// keep their table defaults. Unlike AddDateRangeFilter, no new ID is returned.
        /// </summary>
        public void AddDefinition(FilterDefinition filterDefinition)
        {
            Qex.ReturnsNothing()
                .WithText(@"
INSERT INTO [dbo].[FilterDefinitions] 
       ([IncludeItems], [FilterType], [Value], [ValueID])
VALUES (@includeItems, @filterType, @value, @valueId)
")
                .AddBoolNullableParameter("@includeItems", filterDefinition.IncludeItems)
                .AddStringParameter("@filterType", filterDefinition.FilterType)
                .AddStringParameter("@value", filterDefinition.Value)
                .AddIntParameter("@valueId", filterDefinition.ValueID)
                .Execute();
        }
        /// <summary>
        /// Inserts many definitions with a single multi-row INSERT. Null or empty input returns
        /// before any query is built.
        /// </summary>
        public void AddDefinitions(IEnumerable<FilterDefinition> filterDefsToAdd)
        {
            if (filterDefsToAdd.IsNullOrEmpty()) return;
            var valueParamList = new List<string>();

            // Parameters are attached to this one builder inside the loop, and the text that names
            // them is set only after the loop, so each placeholder in the VALUES list has a
            // matching parameter.
            var qex = Qex.ReturnsNothing();
            int ndx = 0;
            foreach (var row in filterDefsToAdd)
            {
                // The row index suffix keeps parameter names unique. Two rows give
                // "(@includeItems0, @filterType0, @value0, @valueId0)" and "(@includeItems1,
                // ...)", which are joined by a comma and newline into one VALUES list.
                var strNdx = ndx.ToString();
                string valueParamLine = $"(@includeItems{strNdx}, @filterType{strNdx}, @value{strNdx}, @valueId{strNdx})";
                valueParamList.Add(valueParamLine);
                qex
                    .AddBoolNullableParameter("@includeItems" + strNdx, row.IncludeItems)
                    .AddStringParameter("@filterType" + strNdx, row.FilterType)
                    .AddStringParameter("@value" + strNdx, row.Value)
                    .AddIntParameter("@valueId" + strNdx, row.ValueID);
                ndx++;
            }
            var valueParamListJoined = string.Join(","+Environment.NewLine, valueParamList);

            string sql = $@"
INSERT INTO [dbo].[FilterDefinitions] 
([IncludeItems], [FilterType], [Value], [ValueID])
VALUES {valueParamListJoined}
";

            qex.WithText(sql)
                .Execute();
        }
        /// <summary>
        /// Moves InventoryItemFilters rows to a new session. A positive old ID is written straight
        /// into the WHERE text and limits the move to that session; zero or a negative ID moves
        /// every row with a positive session ID. For example, old 0 and new 7 reassign every
        /// session's rows to 7, while old 3 and new 7 touch only session 3.
        /// </summary>
        public void UpdateProcessingSessionId(int oldProcSessId, int newProcSessId)
        {
            string sql = @"
UPDATE [dbo].[InventoryItemFilters]
SET [ProcSessId] = @NewProcSessId
WHERE ##WhereCondition##
";
            string whereConditionPlaceholder = @"##WhereCondition##";
            string whereCondition = oldProcSessId > 0 ? $"[ProcSessId] = {oldProcSessId}" : "[ProcSessId] > 0";

            Qex.ReturnsNothing()
                .WithText(sql.Replace(whereConditionPlaceholder, whereCondition))
                .AddIntParameter("@NewProcSessId", newProcSessId)
                .WithTimeout(0).Execute();
        }
        /// <summary>
        /// Returns the FamilyPid values recorded for a session. A session ID of zero or less
        /// returns an empty sequence without querying.
        /// </summary>
        public IEnumerable<int> GetFilterSessionItems(int procSessId)
        {
            if (procSessId <= 0)
                return Enumerable.Empty<int>();
            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT [FamilyPid]
FROM [dbo].[InventoryItemFilters]
WHERE [ProcSessId] = @ProcSessId
")
                .AddIntParameter("@ProcSessId", procSessId)
                .Execute();
        }
        /// <summary>
        /// Seeds a new case. For each filter name except the file-type and sender-domain filters,
        /// it adds eight CaseCacheItems rows named by appending each FilterCounters suffix, all
        /// valued '0'. It then adds eight case-wide "Filters" rows and two container rows. The same
        /// batch also inserts three fixed definitions: NIST, duplicates and custom file hash.
        /// </summary>
        public void CreateAndInitializeFiltersForNewCase(IEnumerable<string> filterNames)
        {
            var list = new List<string>();
            var qex = Qex.ReturnsNothing();
            int ndx = 0;
            // ndx runs across all filters, so parameter names stay unique: the first kept filter
            // binds @cacheName0 to @cacheName7 and the second binds @cacheName8 to @cacheName15.
            // Each name is passed as a parameter, while the '0' value is written into the text.
            foreach (var filterName in filterNames)
            {
                if (filterName == FilterValues.FileTypeFilter
                    || filterName == FilterValues.SenderDomainFilter)
                    continue;

                foreach (var ending in FilterCounters)
                {
                    var paramName = "@cacheName" + ndx.ToString();
                    var insertValue = $"({paramName}, '0')";
                    list.Add(insertValue);
                    qex.AddStringParameter(paramName, filterName + ending);
                    ndx++;
                }
            }
            // These ten rows are written whatever filterNames holds, so an empty list still yields
            // the three definitions and ten case-wide rows. The "Filters" names match the columns
            // that SetFiltersStatistics unpivots.
            foreach (var ending in FilterCounters)
            {
                var insertValue = $"('Filters{ending}', '0')";
                list.Add(insertValue);
            }

            list.Add("('Filters_ItemsContainerCount', '0')");
            list.Add("('Filters_ItemsContainerSize', '0')");

            var valuesToAdd = string.Join("," + Environment.NewLine, list);

            // The two INSERT statements run as one batch, with the cache VALUES list appended
            // after the second. The list must therefore not be empty, which the ten fixed rows
            // above guarantee.
            string sql = @"
INSERT INTO [dbo].[FilterDefinitions] ([FilterType], [Value], [ValueID], [IncludeItems]) VALUES 
('NistFilter', 'NIST Items', -1, 1),
('DuplicatesFilter', 'Duplicates', -1, 1),
('CustomFileHashFilter', 'Custom File Hash Items', -1, 1)

INSERT INTO [dbo].[CaseCacheItems] ([Name], [Value]) VALUES
" + valuesToAdd;

            qex.WithText(sql)
                .Execute();
        }
        /// <summary>
        /// Deletes definitions by ID in one statement. The IDs go in as a list parameter, and the
        /// IN subquery reads its [Value] column. Null or empty input returns without a query.
        /// </summary>
        public void DeleteFilterDefinitions(IEnumerable<FilterDefinition> filterDefinitions)
        {
            if (filterDefinitions.IsNullOrEmpty()) return;
            
            Qex.ReturnsNothing()
                .WithText($"DELETE FROM [dbo].[FilterDefinitions] WHERE [ID] IN (SELECT [Value] FROM @filterDefinitionIds)")
                .AddIntListParameter("@filterDefinitionIds", filterDefinitions.Select(x => x.Id))
                .Execute();
        }
        /// <summary>
        /// With a positive limit the text becomes "SELECT TOP (10) [Sha1] ..." for a limit of 10.
        /// Zero or less inserts nothing there and returns every hash.
        /// </summary>
        public ICollection<string> GetCustomFileHashes(int maxNumberToRetrieve)
        {
            var sqlFormatter = "SELECT {0} [Sha1] FROM [dbo].[CustomFileHashes]";
            var takeTop = maxNumberToRetrieve > 0 ? $"TOP ({maxNumberToRetrieve})" : string.Empty;
            string sql = string.Format(sqlFormatter, takeTop);

            return Qex.ReturnsCollection<string>().WithText(sql).Execute();
        }
        /// <summary>
        /// The matching row is turned into a FilterDefinition by ParseFilterDefinition.
        /// </summary>
        public FilterDefinition GetFilterDefinition(int id)
        {
            return Qex
                .ReturnsScalar(ParseFilterDefinition)
                .WithText($@"
SELECT {FilterDefinitionColumns}
FROM [dbo].[FilterDefinitions]
WHERE [ID] = @id
")
                .AddIntParameter("@id", id)
                .Execute();
        }
        /// <summary>
        /// Runs the same query as GetFilterDefinitions, but reads it through ReturnsScalar instead
        /// of as a collection.
        /// </summary>
        public FilterDefinition GetFilterDefinition(string filterName)
        {
            return Qex
                .ReturnsScalar(ParseFilterDefinition)
                .WithText($@"
SELECT {FilterDefinitionColumns}
FROM [dbo].[FilterDefinitions]
WHERE [FilterType] = @filterName
")
                .AddStringParameter("@filterName", filterName)
                .Execute();
        }
        public ICollection<FilterDefinition> GetFilterDefinitions(string filterName)
        {
            return Qex
                .ReturnsCollection(ParseFilterDefinition)
                .WithText($@"
SELECT {FilterDefinitionColumns}
FROM [dbo].[FilterDefinitions]
WHERE [FilterType] = @filterName
")
                .AddStringParameter("@filterName", filterName)
                .Execute();
        }
        /// <summary>
        /// Paging shared by all GetPaged methods: page is 1-based, Skip = (page - 1) * perPage, and
        /// ROW_NUMBER rows Skip+1 through Skip+perPage come back in row order. For page 3 of 50,
        /// Skip is 100 and rows 101 to 150 are returned; page 0 asks for rows -49 to 0, which match
        /// nothing. Every query keeps only filterable family parents, where FamilyPid equals Id.
        /// This one selects items with CustomfileHash &gt; 0.
        /// </summary>
        public ICollection<int> GetPagedCustomFileHashFilterItems(int page, int perPage)
        {
            int Skip = (page - 1) * perPage;
            int Take = perPage;
            return Qex.ReturnsCollection<int>()
                .WithText(@"
With CustomRows As 
(
    SELECT ROW_NUMBER() OVER (ORDER BY [Id]) AS [Row], [Id]
    FROM [dbo].[InventoryItems] AS [t0] 
    WHERE [t0].[CustomfileHash] > 0
        AND [t0].[FamilyPid] = [t0].[Id]
        AND [t0].[IsFilterable] = CONVERT(bit,1)
)
Select [r].[Id]
From CustomRows r
Where [r].[Row] Between @skip + 1 AND @skip + @take
Order By [r].[Row]
")
            .AddIntParameter("@skip", Skip)
            .AddIntParameter("@take", Take)
            .Execute();
        }
        /// <summary>
        /// Keeps an item when its date bounds overlap the range: one of its bounds is at or after
        /// startDate, and one is at or before endDate. An item spanning the whole range qualifies,
        /// because its upper bound passes the first test and its lower bound passes the second. An
        /// item with both bounds null fails both tests and is left out.
        /// </summary>
        public ICollection<int> GetPagedDateRangeFilterItems(DateTime startDate, DateTime endDate, int page, int perPage)
        {
            int Skip = (page - 1) * perPage;
            int Take = perPage;
            // Both dates pass through ToSqlSmallDate and are then sent as invariant-culture ISO
            // text rather than as date parameters, so the server converts them for the
            // comparisons.
            return Qex.ReturnsCollection<int>()
                .WithText(@"
With DateRangeRows As 
(
    SELECT ROW_NUMBER() OVER (ORDER BY [Id]) AS [Row], [Id]
    FROM [dbo].[InventoryItems] AS [t0] 
    WHERE (@startDate <= [t0].[DateFilterLowerBound] OR @startDate <= [t0].[DateFilterUpperBound])
        AND (@endDate >= [t0].[DateFilterLowerBound] OR @endDate >= [t0].[DateFilterUpperBound])
        AND [t0].[FamilyPid] = [t0].[Id]
        AND [t0].[IsFilterable] = CONVERT(bit,1)
)
Select [r].[Id]
From DateRangeRows r
Where [r].[Row] Between @skip + 1 AND @skip + @take
Order By [r].[Row]
")
            .AddStringParameter("@startDate", startDate.ToSqlSmallDate().Value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture))
            .AddStringParameter("@endDate", endDate.ToSqlSmallDate().Value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture))
            .AddIntParameter("@skip", Skip)
            .AddIntParameter("@take", Take)
            .Execute();
        }
        /// <summary>
        /// Same paging as the other GetPaged methods, over items with Duplicate &gt; 0.
        /// </summary>
        public ICollection<int> GetPagedDuplicatesFilterItems(int page, int perPage)
        {
            int Skip = (page - 1) * perPage;
            int Take = perPage;
            return Qex.ReturnsCollection<int>()
                .WithText(@"
With DuplicatesRows As 
(
    SELECT ROW_NUMBER() OVER (ORDER BY [Id]) AS [Row], [Id]
    FROM [dbo].[InventoryItems] AS [t0] 
    WHERE [t0].[Duplicate] > 0
        AND [t0].[FamilyPid] = [t0].[Id]
        AND [t0].[IsFilterable] = CONVERT(bit,1)
)
Select [r].[Id]
From DuplicatesRows r
Where [r].[Row] Between @skip + 1 AND @skip + @take
Order By [r].[Row]
")
            .AddIntParameter("@skip", Skip)
            .AddIntParameter("@take", Take)
            .Execute();
        }
        /// <summary>
        /// The file type is matched on the definition's ValueID, not its Value text.
        /// </summary>
        public ICollection<int> GetPagedFileTypeFilterItems(FilterDefinition filterDefinition, int page, int perPage)
        {
            int Skip = (page - 1) * perPage;
            int Take = perPage;
            return Qex.ReturnsCollection<int>()
                .WithText(@"
With FileTypeRows As 
(
    SELECT ROW_NUMBER() OVER (ORDER BY [Id]) AS [Row], [Id]
    FROM [dbo].[InventoryItems] AS [t0] 
    WHERE [t0].[FileType] = @fileType 
        AND [t0].[FamilyPid] = [t0].[Id]
        AND [t0].[IsFilterable] = CONVERT(bit,1)
)
Select [r].[Id]
From FileTypeRows r
Where [r].[Row] Between @skip + 1 AND @skip + @take
Order By [r].[Row]
")
            .AddIntParameter("@fileType", filterDefinition.ValueID)
            .AddIntParameter("@skip", Skip)
            .AddIntParameter("@take", Take)
            .Execute();
        }
        /// <summary>
        /// Rows come from InventoryItemLanguages joined to items and are numbered by InventoryID.
        /// The language is the definition's ValueID. Each matching language row becomes one
        /// numbered row.
        /// </summary>
        public ICollection<int> GetPagedLanguageFilterItems(FilterDefinition filterDefinition, int page, int perPage)
        {
            int Skip = (page - 1) * perPage;
            int Take = perPage;
            return Qex.ReturnsCollection<int>()
                .WithText(@"
WITH LanguageRows AS 
(
    SELECT ROW_NUMBER() OVER (ORDER BY [InventoryID]) AS [Row], [InventoryID] 
    FROM [dbo].[InventoryItemLanguages] AS [t0] 
    JOIN [dbo].[InventoryItems] AS [t1] 
        ON [t0].[InventoryID] =  [t1].[Id]
    WHERE [t0].[LanguageID] = @languageId
        AND [t1].[FamilyPid] = [t1].[Id]
        AND [t1].[IsFilterable] = CONVERT(bit,1)
    
)
SELECT [r].[InventoryID]
FROM LanguageRows r
WHERE [r].[Row] BETWEEN @skip + 1 AND @skip + @take
ORDER BY [r].[Row]
")
            .AddIntParameter("@languageId", filterDefinition.ValueID)
            .AddIntParameter("@skip", Skip)
            .AddIntParameter("@take", Take)
            .Execute();
        }
        /// <summary>
        /// Same paging as the other GetPaged methods, over items with Nist &gt; 0.
        /// </summary>
        public ICollection<int> GetPagedNistFilterItems(int page, int perPage)
        {
            int Skip = (page - 1) * perPage;
            int Take = perPage;
            return Qex.ReturnsCollection<int>()
                .WithText(@"
With NistRows As 
(
    SELECT ROW_NUMBER() OVER (ORDER BY [Id]) AS [Row], [Id]
    FROM [dbo].[InventoryItems] AS [t0] 
    WHERE [t0].[Nist] > 0
        AND [t0].[FamilyPid] = [t0].[Id]
        AND [t0].[IsFilterable] = CONVERT(bit,1)
)
Select [r].[Id]
From NistRows r
Where [r].[Row] Between @skip + 1 AND @skip + @take
Order By [r].[Row]
")
            .AddIntParameter("@skip", Skip)
            .AddIntParameter("@take", Take)
            .Execute();
        }
        /// <summary>
        /// The domain is matched on the definition's Value string, and ValueID is not used. Items
        /// reach the list through Emails rows, which are joined to InventoryItems by InventoryId.
        /// </summary>
        public ICollection<int> GetPagedSenderDomainFilterItems(FilterDefinition filterDefinition, int page, int perPage)
        {
            int Skip = (page - 1) * perPage;
            int Take = perPage;
            return Qex.ReturnsCollection<int>()
                .WithText(@"
With SenderDomainRows As 
(
    SELECT ROW_NUMBER() OVER (ORDER BY [Id]) AS [Row], [Id]
	FROM [dbo].[Emails] AS [t0]
    INNER JOIN [dbo].[InventoryItems] AS [t1] ON [t1].[Id] = [t0].[InventoryId]
    WHERE [t0].[Domain] = @domain
        AND [t1].[FamilyPid] = [t1].[Id]
        AND [t1].[IsFilterable] = CONVERT(bit,1)
)
Select [r].[Id]
From SenderDomainRows r
Where [r].[Row] Between @skip + 1 AND @skip + @take
Order By [r].[Row]
")
            .AddStringParameter("@domain", filterDefinition.Value)
            .AddIntParameter("@skip", Skip)
            .AddIntParameter("@take", Take)
            .Execute();
        }
        /// <summary>
        /// Returns up to N definitions with the highest FamilyCount. N of zero or less returns an
        /// empty list without a query; otherwise N is written into TOP as text. The WHERE drops
        /// date-range definitions that exclude items. A date-range definition with null
        /// IncludeItems is dropped too, since NOT (unknown AND TRUE) is unknown. Other types with
        /// null IncludeItems stay, since NOT (unknown AND FALSE) is TRUE.
        /// </summary>
        public ICollection<FilterDefinition> GetTopFilterDefinitionsByFamilyCount(int numberOfFiltersToGet)
        {
            if (numberOfFiltersToGet <= 0)
                return new List<FilterDefinition>();

            string sql = $@"
SELECT TOP ({numberOfFiltersToGet.ToString()}) {FilterDefinitionColumns}
FROM [dbo].[FilterDefinitions]
WHERE NOT ([IncludeItems] = 0 AND [FilterType] = 'DateRangeFilter')
ORDER BY [FamilyCount] DESC
";
            return Qex
                .ReturnsCollection(ParseFilterDefinition)
                .WithText(sql)
                .Execute();
        }
        /// <summary>
        /// Same rules as GetTopFilterDefinitionsByFamilyCount, ranked by FamilySize instead.
        /// </summary>
        public ICollection<FilterDefinition> GetTopFilterDefinitionsBySize(int numberOfFiltersToGet)
        {
            if (numberOfFiltersToGet <= 0)
                return new List<FilterDefinition>();

            string sql = $@"
SELECT TOP ({numberOfFiltersToGet.ToString()}) {FilterDefinitionColumns}
FROM [dbo].[FilterDefinitions]
WHERE NOT ([IncludeItems] = 0 AND [FilterType] = 'DateRangeFilter')
ORDER BY [FamilySize] DESC
";
            return Qex
                .ReturnsCollection(ParseFilterDefinition)
                .WithText(sql)
                .Execute();
        }
        /// <summary>
        /// Returns true when at least one definition of the type has IncludeItems equal to
        /// includeItemsValue, so passing false asks whether any definition excludes. Rows with null
        /// IncludeItems never match either value. The EXISTS yields 1 or 0, and &gt; 0 turns that
        /// into the bool.
        /// </summary>
        public bool IsFilterExcludingItems(string filterName, bool includeItemsValue)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[FilterDefinitions]
    WHERE [FilterType] = @filterType AND [IncludeItems] = @includeItems
) THEN 1 ELSE 0 END AS [IsExcluding];
")
                .AddStringParameter("@filterType", filterName)
                .AddBoolParameter("@includeItems", includeItemsValue)
                .Execute() > 0;
        }
        /// <summary>
        /// Computes case-wide totals in one pass over InventoryItems. Items with IsFiltered 1 feed
        /// the Included counters, items with 0 feed the Excluded ones, and null feeds neither. The
        /// container counters count items whose FileType is in ignoredContainerFileTypes. UNPIVOT
        /// turns the ten columns into ten rows named after the columns; each row updates the
        /// matching CaseCacheItems row, or is inserted when no such row exists.
        /// </summary>
        public void SetFiltersStatistics(ICollection<int> ignoredContainerFileTypes)
        {
            // For input {3,7} the IDs are joined as "3,7", and string.Format places that into both
            // IN ({0}) lists. Because the text goes through string.Format, any literal brace added
            // to this SQL has to be doubled.
            string ignoredContainerFileTypesValue = string.Join(",", ignoredContainerFileTypes.Select(x => x.ToString()));
            string sqlSalt = @"
-- Calculate the totals for the filter and store into a temp table
DECLARE @FilterTempTotals TABLE (FilterType varchar(100), CacheValue bigint, CacheName varchar(100));

;WITH 
CTE ( 
     Filters_ItemsIncludedCount,Filters_ItemsIncludedSize,Filters_ItemsIncludedFamilyCount,Filters_ItemsIncludedFamilySize,Filters_ItemsExcludedCount,Filters_ItemsExcludedSize,Filters_ItemsExcludedFamilyCount,Filters_ItemsExcludedFamilySize,Filters_ItemsContainerCount,Filters_ItemsContainerSize
)
AS
(
    SELECT 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=1 THEN 1 ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=1 THEN II.Size ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=1 THEN II.FamilyCount ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=1 THEN II.FamilySize ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=0 THEN 1 ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=0 THEN II.Size ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=0 THEN II.FamilyCount ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN II.IsFiltered=0 THEN II.FamilySize ELSE 0 END), 0) as bigint),
        CAST(COALESCE(SUM(CASE WHEN II.FileType IN ({0}) THEN 1 ELSE 0 END), 0) as bigint),
        CAST(COALESCE(SUM(CASE WHEN II.FileType IN ({0}) THEN II.Size ELSE 0 END), 0) as bigint)
    FROM InventoryItems II
)
,PivotData (CacheValue, CacheName) AS
(
    SELECT * FROM CTE
    UNPIVOT
    (
        CacheValue FOR CacheName IN (
            Filters_ItemsIncludedCount,Filters_ItemsIncludedSize,Filters_ItemsIncludedFamilyCount,Filters_ItemsIncludedFamilySize,Filters_ItemsExcludedCount,Filters_ItemsExcludedSize,Filters_ItemsExcludedFamilyCount,Filters_ItemsExcludedFamilySize,Filters_ItemsContainerCount,Filters_ItemsContainerSize
        )
    ) AS PD
)
INSERT INTO @FilterTempTotals (CacheValue, CacheName) select CacheValue, CacheName FROM PivotData;

-- Upsert the values into the cache table. These should really be columns in a Filters table instead of rows in some *temporary* cache table
UPDATE CCI
SET[Value] = CAST(CAST(PVT.CacheValue AS NVARCHAR(20)) AS ntext), 
    [LastMod] = GETUTCDATE()
FROM CaseCacheItems CCI
   JOIN @FilterTempTotals PVT ON CCI.[Name] = PVT.[CacheName];

INSERT INTO CaseCacheItems([Name], [Value], [LastMod])
SELECT[CacheName], CAST(CAST([CacheValue] AS NVARCHAR(20)) AS ntext), GETUTCDATE()
FROM @FilterTempTotals FTT
WHERE NOT EXISTS(SELECT* FROM CaseCacheItems WHERE [Name] = [CacheName]);
";
            string sql = string.Format(sqlSalt, ignoredContainerFileTypesValue);

            Qex.ReturnsNothing()
                .WithText(sql)
                .WithTimeout(0)
                .Execute();
        }
        /// <summary>
        /// Sets the [IsFiltered] column. Can't update columns in the InventoryItems table since it is a view of other tables.
        /// </summary>
        public void SetItemsIsFiltered(IEnumerable<string> filterNamesToUpdate, ICollection<int> ignoredContainerFileTypes, int procSessId)
        {
            // Builds one batch in a fixed order: recreate #TempIsFiltered, seed it, run each
            // filter's exclusion statement, then write the flags back. Seeding adds every
            // filterable item with IsFiltered 1 and its current value as PrevIsFiltered. With a
            // positive procSessId the placeholder becomes ProcSessJoinClause, so only that
            // session's family parents are seeded; otherwise the placeholder is removed and all
            // filterable items are seeded.
            var useTempFiltered = $@"
INSERT INTO #TempIsFiltered (InventoryID, IsFiltered, PrevIsFiltered)
SELECT II.[Id], 1, II.[IsFiltered]
FROM InventoryItems II
{ProcSessJoinPlaceholder}
WHERE II.[IsFilterable] = 1
".Replace(ProcSessJoinPlaceholder, procSessId > 0 ? ProcSessJoinClause : string.Empty);

            // One exclusion statement per name, concatenated in input order. Each statement only
            // sets IsFiltered to 0, so the order does not change the result, and an item stays
            // included only if no filter excludes it. An unknown name throws from
            // GetItemsExcludedQuery while the text is being built, before anything executes.
            var updateItemsExcludedSqls = filterNamesToUpdate.Select(x => GetItemsExcludedQuery(x));

            // Update the InventoryItems using the temp table
            var ignoredContainerFileTypesValue = string.Join(",", ignoredContainerFileTypes.Select(x => x.ToString()));
            // Writes the results to whole families: every item whose FamilyPid is a seeded ID is
            // updated. Only the parent itself, where Id equals InventoryID, gets IsFiltered; the
            // other members get NULL. IsFilteredFamily takes the parent's result for each member,
            // except members whose FileType is in the ignored container list, which get NULL. Rows
            // are touched only when IsFiltered is null, the result changed, or there was no
            // previous value.
            var setIsFiltered = $@"
UPDATE II
SET II.IsFiltered = CASE 
                      WHEN II.Id = TIS.InventoryID THEN TIS.IsFiltered
                      ELSE NULL
                    END,
    II.IsFilteredFamily = CASE 
                            WHEN FileType IN ({ignoredContainerFileTypesValue}) THEN NULL
                            ELSE TIS.IsFiltered
                          END
FROM InventoryItems II
    JOIN #TempIsFiltered TIS ON II.FamilyPid = TIS.InventoryID
WHERE II.IsFiltered IS NULL
   OR TIS.IsFiltered <> TIS.PrevIsFiltered
   OR TIS.PrevIsFiltered IS NULL
";

            // The temp table is dropped first when it exists, so a repeated call on the same
            // connection starts empty. InventoryID is its primary key, so the exclusion updates
            // and the final join each find one row per item.
            var sql = @"
IF OBJECT_ID('tempdb..#TempIsFiltered') IS NOT NULL 
    DROP TABLE #TempIsFiltered
CREATE TABLE #TempIsFiltered
(
    [InventoryID] [int] NOT NULL, 
    [IsFiltered] [bit] NULL,
    [PrevIsFiltered] [bit] NULL,
    PRIMARY KEY (InventoryID)
)

" + useTempFiltered
+ string.Concat(updateItemsExcludedSqls)
+ setIsFiltered;


            // @ProcSessId is added only when the join clause was put into the text, which keeps
            // the text and the parameters in step.
            Qex.ReturnsNothing()
                .WithText(sql)
                .WithTimeout(0)
                .If(procSessId > 0, q => q.AddIntParameter("@ProcSessId", procSessId))
                .Execute();
        }
        public void UpdateDateRangeFilterDefinition(FilterDefinition filterDefinition)
        {
            string filterValue = $"[{filterDefinition.StartDate?.ToString("yyyy-MM-dd") ?? ""}]-[{filterDefinition.EndDate?.ToString("yyyy-MM-dd") ?? ""}]";
            var qex = Qex.ReturnsNothing()
                .AddIntParameter("@ID", filterDefinition.Id)
                .AddStringParameter("@newValue", filterValue);
            
            var fieldsToUpdate = new List<string>();
            fieldsToUpdate.Add("[Value] = @newValue");
            if (filterDefinition.StartDate != null)
            {
                fieldsToUpdate.Add("StartDate = @StartDate");
                qex.AddDateTimeNullableParameter("@StartDate", filterDefinition.StartDate);
            }
            if (filterDefinition.EndDate != null)
            {
                fieldsToUpdate.Add("EndDate = @EndDate");
                qex.AddDateTimeNullableParameter("@EndDate", filterDefinition.EndDate);
            }

            var fieldsToUpdateValue = string.Join(", ", fieldsToUpdate);

            string sql = $@"
UPDATE FilterDefinitions 
SET {fieldsToUpdateValue}
WHERE ID = @ID
";
            qex.WithText(sql)
               .Execute();
        }
        /// <summary>
        /// Refreshes the per-definition counters in FilterDefinitions for one filter type.
        /// GetFilterAggregateWhere supplies the matching clause, which fills both {0} slots; it
        /// must end in a WHERE clause, because "AND II.IsFilterable = 1" or "AND II.IsFiltered = 1"
        /// follows it. Count, Size, FamilyCount and FamilySize cover all filterable matches.
        /// RemainingCount and RemainingSize sum FamilyCount and FamilySize over matches still
        /// marked IsFiltered 1, so they reflect the last SetItemsIsFiltered run.
        /// </summary>
        public void UpdateFilterDefinitionStatistics(string filterName)
        {
            var subQ = GetFilterAggregateWhere(filterName);

            // The UNION adds a zero row for each definition, so a definition with no matching
            // items still receives zeros instead of being dropped by the final joins. Rows are
            // grouped by type and Value, so definitions that share both get the same totals.
            string sqlSalt = @"
;WITH BaseData (FilterType, FilterValue, TotalCount, TotalSize, TotalFamilyCount, TotalFamilySize) AS
(
    SELECT DEF.FilterType, DEF.[Value], COUNT(*), COALESCE(SUM(II.Size),0), COALESCE(SUM(II.FamilyCount),0), COALESCE(SUM(II.FamilySize),0)
    FROM InventoryItems II
        JOIN FilterDefinitions DEF ON DEF.FilterType = @FilterName
    {0}
      AND II.IsFilterable = 1
    GROUP BY DEF.FilterType, DEF.[Value]
    UNION
    SELECT DEF.FilterType, DEF.[Value], 0, 0, 0, 0
    FROM FilterDefinitions DEF 
    WHERE DEF.FilterType = @FilterName
)
,BaseTotalsData (FilterType, FilterValue, TotalCount, TotalSize, TotalFamilyCount, TotalFamilySize) AS
(
    SELECT FilterType, FilterValue, SUM(TotalCount), SUM(TotalSize), SUM(TotalFamilyCount), SUM(TotalFamilySize)
    FROM BaseData
    GROUP BY FilterType, FilterValue
)
,RemainingData (FilterType, FilterValue, TotalCount, TotalSize) AS
(
    SELECT DEF.FilterType, DEF.[Value], COALESCE(SUM(II.FamilyCount),0), COALESCE(SUM(II.FamilySize),0)
    FROM InventoryItems II
        JOIN FilterDefinitions DEF ON DEF.FilterType = @FilterName
    {0}
      AND II.IsFiltered = 1
    GROUP BY DEF.FilterType, DEF.[Value]
    UNION
    SELECT DEF.FilterType, DEF.[Value], 0, 0
    FROM FilterDefinitions DEF 
    WHERE DEF.FilterType = @FilterName
)
,RemainingTotalsData (FilterType, FilterValue, RemainingCount, RemainingSize) AS
(
    SELECT FilterType, FilterValue, SUM(TotalCount), SUM(TotalSize)
    FROM RemainingData
    GROUP BY FilterType, FilterValue
)
UPDATE FD
SET FD.[Count] = BTD.TotalCount,
    FD.[Size] = BTD.TotalSize,
    FD.[FamilyCount] = BTD.TotalFamilyCount,
    FD.[FamilySize] = BTD.TotalFamilySize,
    FD.[RemainingCount] = RTD.[RemainingCount],
    FD.[RemainingSize] = RTD.[RemainingSize]
FROM FilterDefinitions FD
    JOIN BaseTotalsData BTD ON FD.[FilterType] = BTD.[FilterType] AND FD.[Value] = BTD.[FilterValue]
    JOIN RemainingTotalsData RTD ON FD.[FilterType] = RTD.[FilterType] AND FD.[Value] = RTD.[FilterValue]
";
            string sql = string.Format(sqlSalt, subQ);

            Qex.ReturnsNothing()
                .WithText(sql)
                .WithTimeout(0)
                .AddStringParameter("@FilterName", filterName)
                .Execute();
        }
        /// <summary>
        /// Sends the date-range and language filters to their own statistics SQL. Every other name
        /// goes to the common path, which throws for any name GetFilterAggregateWhere does not
        /// know.
        /// </summary>
        public void UpdateFilterStatistics(string filterName)
        {
            switch (filterName)
            {
                case FilterValues.DateRangeFilter:
                    UpdateDateRangeFilterStatistics();
                    break;
                case FilterValues.LanguageFilter:
                    UpdateLanguageFilterStatistics();
                    break;
                default:
                    UpdateFilterStatisticsCommon(filterName);
                    break;
            }
        }
        /// <summary>
        /// Sets IncludeItems with one UPDATE per definition, all sent as one batch. The values are
        /// written into the text: ID 5 with null IncludeItems gives "UPDATE
        /// [dbo].[FilterDefinitions] SET [IncludeItems] = NULL WHERE [ID] = 5;". Null or empty
        /// input returns without a query.
        /// </summary>
        public void UpdateIncludeItemsValue(IEnumerable<FilterDefinition> filterDefsToUpdate)
        {
            if (filterDefsToUpdate.IsNullOrEmpty()) return;
            var statements = filterDefsToUpdate
                .Select(x => $"UPDATE [dbo].[FilterDefinitions] SET [IncludeItems] = {GetIncludeItemsSqlValue(x.IncludeItems)} WHERE [ID] = {x.Id.ToString()};");

            string allStatements = string.Join(Environment.NewLine, statements);
            Qex.ReturnsNothing()
                .WithText(allStatements)
                .Execute();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Maps one reader row by column name, so every name read here must be selected; that is
        /// why each caller selects FilterDefinitionColumns. IncludeItems, StartDate and EndDate are
        /// read through nullable getters.
        /// </summary>
        private static FilterDefinition ParseFilterDefinition(System.Data.Common.DbDataReader r)
        {
            return new FilterDefinition()
            {
                Id = r.GetInt32("ID"),
                FilterType = r.GetString("FilterType"),
                IncludeItems = r.GetBooleanNullable("IncludeItems"),
                Value = r.GetString("Value"),
                ValueID = r.GetInt32("ValueID"),
                Count = r.GetInt32("Count"),
                Size = r.GetInt64("Size"),
                StartDate = r.GetDateTimeNullable("StartDate"),
                EndDate = r.GetDateTimeNullable("EndDate"),
                RemainingCount = r.GetInt32("RemainingCount"),
                RemainingSize = r.GetInt64("RemainingSize"),
                FamilyCount = r.GetInt32("FamilyCount"),
                FamilySize = r.GetInt64("FamilySize"),
                ValueHash = r.GetString("ValueHash")
            };
        }
        /// <summary>
        /// Returns the item-matching clause. For filters with per-value definitions it links items
        /// to the definition alias DEF; for NIST, duplicates and custom hashes it tests only an
        /// item flag. The language and sender-domain clauses add a JOIN before their WHERE. Every
        /// result ends with a WHERE condition, so callers can append AND terms. Unknown names
        /// throw.
        /// </summary>
        private string GetFilterAggregateWhere(string filterName)
        {
            switch (filterName)
            {
                case FilterValues.CustomFileHashFilter: return "WHERE II.CustomFileHash > 0";
                // Overlap test with an inclusive end day.
                // DATEADD(minute,-1,DATEADD(day,1,EndDate)) gives the last minute of the end day,
                // so an end at midnight of day E becomes 23:59 on E. A null StartDate or EndDate
                // makes the comparison unknown, so such a definition matches nothing.
                case FilterValues.DateRangeFilter: return "WHERE (II.DateFilterUpperBound >= DEF.StartDate AND II.DateFilterLowerBound <= DATEADD(minute,-1,DATEADD(day,1,DEF.EndDate)))";
                case FilterValues.DuplicatesFilter: return "WHERE II.Duplicate > 0";
                case FilterValues.FileTypeFilter: return "WHERE II.FileType = DEF.ValueID";
                case FilterValues.LanguageFilter: return $@"JOIN [dbo].[InventoryItemLanguages] IL ON II.Id = IL.InventoryId
WHERE IL.LanguageID = DEF.ValueID";
                case FilterValues.NistFilter: return "WHERE II.Nist > 0";
                case FilterValues.SenderDomainFilter: return $@"JOIN Emails EM ON II.Id = EM.InventoryId
WHERE EM.Domain = CONVERT(VARCHAR(150), DEF.Value)";
                default: throw new Exception($"A filter named {filterName} was added and no SQL for {nameof(GetFilterAggregateWhere)} was added.  This SQL must be added.");
            }
        }
        /// <summary>
        /// Turns the nullable flag into a SQL literal for the text that UpdateIncludeItemsValue
        /// builds.
        /// </summary>
        private string GetIncludeItemsSqlValue(bool? includeItems)
        {
            if (includeItems == null)
                return "NULL";
            if (includeItems.Value == false)
                return "0";
            return "1";
        }
        /// <summary>
        /// Returns an UPDATE that sets IsFiltered to 0 in #TempIsFiltered for the items one filter
        /// excludes. It is meant to run only inside the SetItemsIsFiltered batch, after the temp
        /// table is seeded. Only rows already seeded can change, so this step never adds items.
        /// </summary>
        private string GetItemsExcludedQuery(string filterName)
        {
            string sql;
            switch (filterName)
            {
                // The NIST, duplicates and custom-hash statements test only the item flag and
                // never read FilterDefinitions. Once the name is passed in, every flagged
                // filterable item is excluded.
                case FilterValues.CustomFileHashFilter:
                    sql = @"
UPDATE #TempIsFiltered 
SET [IsFiltered] = 0 
WHERE InventoryID IN (
    SELECT II.[Id]
    FROM [dbo].[InventoryItems] II
       --ProcSessJoinClause--
    WHERE II.[CustomFileHash] = 1 
      AND II.[IsFilterable] = 1
)
";
                    break;
                case FilterValues.DuplicatesFilter:
                    sql = @"
UPDATE #TempIsFiltered 
SET [IsFiltered] = 0 
WHERE InventoryID IN (
    SELECT II.[Id]
    FROM [dbo].[InventoryItems] II
       --ProcSessJoinClause--
    WHERE II.[Duplicate] = 1 
      AND II.[IsFilterable] = 1
)
";
                    break;
                // An item is excluded when its FileType equals the ValueID of a file-type
                // definition whose IncludeItems is 0.
                case FilterValues.FileTypeFilter:
                    sql = @"
UPDATE #TempIsFiltered 
SET [IsFiltered] = 0 
WHERE InventoryID IN (
    SELECT II.[Id]
    FROM [dbo].[InventoryItems] II
        JOIN [dbo].[FilterDefinitions] FD ON FD.[FilterType] = 'FileTypeFilter' AND II.[FileType] = FD.[ValueID] AND FD.[IncludeItems] = 0
       --ProcSessJoinClause--
    WHERE II.[IsFilterable] = 1
)
";
                    break;
                case FilterValues.LanguageFilter:
                    // For each item, this takes the MAX over those of its languages that match a
                    // language definition, reading null IncludeItems as 1. The item is excluded
                    // only when every matching definition excludes, so one including or null
                    // definition keeps it. Items with no language covered by a definition are
                    // absent from the CTE and stay included.
                    sql = @"
;WITH ItemExcludeLang AS 
(
    SELECT II.[Id], MAX(COALESCE(FD.[IncludeItems],1)) AS [LangInclude]
    FROM [dbo].[InventoryItems] II
        JOIN [dbo].[InventoryItemLanguages] IIL ON II.[Id] = IIL.[InventoryID]
        JOIN [dbo].[FilterDefinitions] FD ON FD.[FilterType] = 'LanguageFilter' AND FD.[ValueID] = IIL.[LanguageID]
       --ProcSessJoinClause--
    WHERE II.[IsFilterable] = 1
    GROUP BY II.[Id]
)
UPDATE #TempIsFiltered 
SET [IsFiltered] = 0 
WHERE InventoryID IN (
    SELECT [Id]
    FROM [ItemExcludeLang]
    WHERE [LangInclude] = 0
)
";
                    break;
                case FilterValues.NistFilter:
                    sql = @"
UPDATE #TempIsFiltered 
SET [IsFiltered] = 0 
WHERE InventoryID IN (
    SELECT II.[Id]
    FROM [dbo].[InventoryItems] II
       --ProcSessJoinClause--
    WHERE II.[Nist] = 1 
      AND II.[IsFilterable] = 1
)
";
                    break;
                case FilterValues.SenderDomainFilter:
                    // An item is excluded when any of its Emails rows has a domain equal to the
                    // Value of a sender-domain definition whose IncludeItems is 0. Value is
                    // converted to VARCHAR(150) for the comparison.
                    sql = @"
UPDATE #TempIsFiltered 
SET [IsFiltered] = 0 
WHERE InventoryID IN (
    SELECT II.[Id]
    FROM [dbo].[InventoryItems] II
        JOIN [dbo].[Emails] EM ON EM.[InventoryId] = II.[Id]
       --ProcSessJoinClause--
        JOIN [dbo].[FilterDefinitions] FD ON FD.[FilterType] = 'SenderDomainFilter' AND EM.Domain = CONVERT(VARCHAR(150), FD.[Value]) AND FD.[IncludeItems] = 0
    WHERE II.[IsFilterable] = 1
)
";
                    break;
                case FilterValues.DateRangeFilter:
                    // Item bounds that are null are replaced by the minimum and maximum allowable
                    // dates. Such an item then spans the full range, overlaps every including
                    // definition, and stays included.
                    sql = DateRangeFilterItemsExcludedSql;
                    break;
                default:
                    throw new Exception($"A filter named {filterName} was added and no SQL for {nameof(GetItemsExcludedQuery)} was added.  This SQL must be added.");
            }

            return sql;
        }

        /// <summary>
        /// Date exclusion works by contrast with a catch-all range. The inner UNION holds every
        /// including date definition with DateInclude 1, plus one full-range row with DateInclude 0
        /// that exists only when some including definition exists. Each filterable item is
        /// left-joined to the ranges it overlaps and keeps MAX(DateInclude). With no including
        /// definitions nothing joins, COALESCE gives 1, and no item is excluded; otherwise an item
        /// that overlaps only the catch-all gets 0 and is excluded.
        /// </summary>
        private readonly string DateRangeFilterItemsExcludedSql = $@"
;WITH ItemExcludeDate AS 
(
    SELECT II.Id, MAX(COALESCE(FDDR.[DateInclude],1)) AS [DateInclude]
    FROM InventoryItems II
    {ProcSessJoinPlaceholder}
    LEFT JOIN (
        SELECT FD.[StartDate], FD.[EndDate], FD.[DateInclude]
        FROM (
                SELECT FD.[StartDate], FD.[EndDate], 1 AS [DateInclude]
                FROM [dbo].[FilterDefinitions] FD
                WHERE FD.[FilterType]='{FilterValues.DateRangeFilter}'
                AND FD.[IncludeItems]=1
                UNION
                SELECT CONVERT(SMALLDATETIME, '{FilterValues.MinimumAllowableDateString}') AS [StartDate],
                        CONVERT(SMALLDATETIME, '{FilterValues.MaximumAllowableDateString}') AS [EndDate],
                        0 AS [DateInclude]
                WHERE EXISTS (SELECT 1 FROM [dbo].[FilterDefinitions] WHERE [FilterType]='{FilterValues.DateRangeFilter}' AND [IncludeItems]=1)
        ) FD
    ) FDDR ON COALESCE(II.[DateFilterUpperBound], CONVERT(SMALLDATETIME, '{FilterValues.MaximumAllowableDateString}')) >= COALESCE(FDDR.[StartDate], CONVERT(SMALLDATETIME, '{FilterValues.MinimumAllowableDateString}'))
            AND COALESCE(II.[DateFilterLowerBound], CONVERT(SMALLDATETIME, '{FilterValues.MinimumAllowableDateString}')) <= DATEADD(minute,-1,DATEADD(day,1, COALESCE(FDDR.[EndDate], CONVERT(SMALLDATETIME, '{FilterValues.MaximumAllowableDateString}'))))
    WHERE II.[IsFilterable] = 1
    GROUP BY II.Id
)
UPDATE #TempIsFiltered 
SET [IsFiltered] = 0 
WHERE InventoryID IN (
    SELECT [Id]
    FROM [ItemExcludeDate]
    WHERE [DateInclude] = 0
)
";
        /// <summary>
        /// Writes the eight date-range counters into CaseCacheItems. Included counts distinct
        /// filterable items whose bounds overlap any including definition. With none, the LEFT JOIN
        /// leaves DEF null, the fixed default dates span everything, and every item with both
        /// bounds set counts. Excluded counts filterable items outside a second version of that set
        /// that fills in null item bounds, and it needs at least one date-range definition through
        /// the DRF join. An item with a null bound is never counted as included; with both bounds
        /// null it counts in neither.
        /// </summary>
        private void UpdateDateRangeFilterStatistics()
        {

            var filterName = FilterValues.DateRangeFilter;
            string sqlSalt = @"
DECLARE @FilterTempTotals TABLE (FilterType varchar(100), CacheValue bigint, CacheName varchar(100));

;WITH 
BaseData ( FilterType, 
      {0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
      {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize
    )
AS
(
    SELECT IncItems.FilterType, 
        CAST(COALESCE(COUNT(IncItems.Id), 0) as bigint), 
        CAST(COALESCE(SUM(IncItems.Size), 0) as bigint), 
        CAST(COALESCE(SUM(IncItems.FamilyCount), 0) as bigint), 
        CAST(COALESCE(SUM(IncItems.FamilySize), 0) as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint)
    FROM InventoryItems InvItems 
        JOIN (SELECT DISTINCT '{0}' AS [FilterType], II.[Id], II.[Size], II.[FamilyCount], II.[FamilySize]
              FROM InventoryItems II
              LEFT JOIN FilterDefinitions DEF ON DEF.[FilterType] = '{0}' AND DEF.IncludeItems=1
              WHERE (II.DateFilterUpperBound >= COALESCE(DEF.StartDate, CONVERT(SMALLDATETIME, '1900-01-01'))
                        AND 
                     II.DateFilterLowerBound <= DATEADD(minute,-1,DATEADD(day,1, COALESCE(DEF.EndDate, CONVERT(SMALLDATETIME, '2079-06-05')))) )
                AND II.[IsFilterable]=1
             ) IncItems
             ON InvItems.Id = IncItems.Id
    GROUP BY IncItems.FilterType

    UNION

    SELECT ExcItems.FilterType, 
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(COALESCE(COUNT(ExcItems.Id), 0) as bigint), 
        CAST(COALESCE(SUM(ExcItems.Size), 0) as bigint), 
        CAST(COALESCE(SUM(ExcItems.FamilyCount), 0) as bigint), 
        CAST(COALESCE(SUM(ExcItems.FamilySize), 0) as bigint)
    FROM InventoryItems InvItems
        JOIN (SELECT DISTINCT DRF.FilterType, IItems.[Id], IItems.[Size], IItems.[FamilyCount], IItems.[FamilySize]
              FROM InventoryItems IItems
                JOIN FilterDefinitions DRF ON DRF.FilterType = '{0}'
              WHERE IItems.[IsFilterable] = 1
                AND IItems.Id NOT IN (SELECT II.Id
                                      FROM InventoryItems II
                                      LEFT JOIN FilterDefinitions DEF ON DEF.[FilterType] = '{0}' AND DEF.IncludeItems=1
                                      WHERE ((COALESCE(II.DateFilterUpperBound, CONVERT(SMALLDATETIME, '2079-06-05'))  >= COALESCE(DEF.StartDate, CONVERT(SMALLDATETIME, '1900-01-01')))
                                              AND 
                                              COALESCE(II.DateFilterLowerBound, CONVERT(SMALLDATETIME, '1900-01-01')) <= DATEADD(minute,-1,DATEADD(day,1, COALESCE(DEF.EndDate, CONVERT(SMALLDATETIME, '2079-06-05'))))
                                              )
                                        AND II.[IsFilterable]=1
                                     )
             ) ExcItems
             ON InvItems.Id = ExcItems.Id
    GROUP BY ExcItems.FilterType

    UNION
    SELECT '{0}', 0, 0, 0, 0, 0, 0, 0, 0
)
,TotalsData (FilterType, 
      {0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
      {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize )
AS
(
    SELECT FilterType, 
      SUM({0}_ItemsIncludedCount), SUM({0}_ItemsIncludedSize), SUM({0}_ItemsIncludedFamilyCount), SUM({0}_ItemsIncludedFamilySize),
      SUM({0}_ItemsExcludedCount), SUM({0}_ItemsExcludedSize), SUM({0}_ItemsExcludedFamilyCount), SUM({0}_ItemsExcludedFamilySize)
    FROM BaseData
    GROUP BY FilterType
)
,PivotData (FilterType, CacheValue, CacheName) AS
(
    SELECT * FROM TotalsData
    UNPIVOT
    (
        CacheValue FOR CacheName IN ({0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
                                     {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize)
    ) AS PD
)
INSERT INTO @FilterTempTotals (FilterType, CacheValue, CacheName) 
    SELECT FilterType, SUM(CacheValue), CacheName 
    FROM PivotData
    GROUP BY FilterType, CacheName 
-- Upsert the values into the cache table. These should really be columns in a Filters table instead of rows in some *temporary* cache table
UPDATE CCI
SET[Value] = CAST(CAST(PVT.CacheValue AS NVARCHAR(20)) AS ntext), 
    [LastMod] = GETUTCDATE()
FROM CaseCacheItems CCI
   JOIN @FilterTempTotals PVT ON CCI.[Name] = PVT.[CacheName];

INSERT INTO CaseCacheItems([Name], [Value], [LastMod])
SELECT[CacheName], CAST(CAST([CacheValue] AS NVARCHAR(20)) AS ntext), GETUTCDATE()
FROM @FilterTempTotals FTT
WHERE NOT EXISTS(SELECT* FROM CaseCacheItems WHERE [Name] = [CacheName]);
";
            // {0} becomes the filter name, both in the quoted values and in the column names that
            // turn into cache names. The trailing constant zero row makes the upsert write all
            // eight counters even when no definition exists, and GROUP BY with SUM merges it with
            // the real rows.
            string sql = string.Format(sqlSalt, filterName);
            Qex.ReturnsNothing()
                .WithText(sql)
                .WithTimeout(0)
                .Execute();
        }
        /// <summary>
        /// Counts join rows between filterable items and the definitions of the type that the
        /// aggregate clause matches. IncludeItems 1 or null adds to Included and 0 adds to
        /// Excluded, so an item matched by two definitions counts twice. The totals cover the whole
        /// type, not one value. The zero row is drawn from FilterDefinitions, so when the type has
        /// no definitions BaseData is empty and no cache row is written or changed.
        /// </summary>
        private void UpdateFilterStatisticsCommon(string filterName)
        {
            var fromWhere = GetFilterAggregateWhere(filterName);

            string sqlSalt = @"
-- Calculate the totals for the filter and store into a temp table
DECLARE @FilterTempTotals TABLE (FilterType varchar(100), CacheValue bigint, CacheName varchar(100));

;WITH 
BaseData ( FilterType, 
      {0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
      {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize )
AS
(
    SELECT DEF.FilterType, 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=1 OR DEF.IncludeItems IS NULL THEN 1 ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=1 OR DEF.IncludeItems IS NULL THEN II.Size ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=1 OR DEF.IncludeItems IS NULL THEN II.FamilyCount ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=1 OR DEF.IncludeItems IS NULL THEN II.FamilySize ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=0 THEN 1 ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=0 THEN II.Size ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=0 THEN II.FamilyCount ELSE 0 END), 0) as bigint), 
        CAST(COALESCE(SUM(CASE WHEN DEF.IncludeItems=0 THEN II.FamilySize ELSE 0 END), 0) as bigint)
    FROM InventoryItems II
        JOIN FilterDefinitions DEF ON DEF.FilterType = '{0}'
    {1}
      AND II.IsFilterable = 1
    GROUP BY DEF.FilterType
    UNION
    SELECT DEF.FilterType, 0, 0, 0, 0, 0, 0, 0, 0
    FROM FilterDefinitions DEF 
    WHERE DEF.FilterType = '{0}'
)
,TotalsData (FilterType, 
      {0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
      {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize )
AS
(
    SELECT FilterType, 
      SUM({0}_ItemsIncludedCount), SUM({0}_ItemsIncludedSize), SUM({0}_ItemsIncludedFamilyCount), SUM({0}_ItemsIncludedFamilySize),
      SUM({0}_ItemsExcludedCount), SUM({0}_ItemsExcludedSize), SUM({0}_ItemsExcludedFamilyCount), SUM({0}_ItemsExcludedFamilySize)
    FROM BaseData
    GROUP BY FilterType
)
,PivotData (FilterType, CacheValue, CacheName) AS
(
    SELECT * FROM TotalsData
    UNPIVOT
    (
        CacheValue FOR CacheName IN ({0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
                                     {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize)
    ) AS PD
)
INSERT INTO @FilterTempTotals (FilterType, CacheValue, CacheName) select FilterType, CacheValue, CacheName FROM PivotData;

-- Upsert the values into the cache table. These should really be columns in a Filters table instead of rows in some *temporary* cache table
UPDATE CCI
SET[Value] = CAST(CAST(PVT.CacheValue AS NVARCHAR(20)) AS ntext), 
    [LastMod] = GETUTCDATE()
FROM CaseCacheItems CCI
   JOIN @FilterTempTotals PVT ON CCI.[Name] = PVT.[CacheName];

INSERT INTO CaseCacheItems([Name], [Value], [LastMod])
SELECT[CacheName], CAST(CAST([CacheValue] AS NVARCHAR(20)) AS ntext), GETUTCDATE()
FROM @FilterTempTotals FTT
WHERE NOT EXISTS(SELECT* FROM CaseCacheItems WHERE [Name] = [CacheName]);
";
            // {0} is the filter name, used as quoted text and as the prefix of the CTE column
            // names that become cache names; {1} is the matching clause. The name therefore has to
            // be valid inside an identifier, and any literal brace added to this SQL must be
            // doubled for string.Format.
            string sql = string.Format(sqlSalt, filterName, fromWhere);
            Qex.ReturnsNothing()
                .WithText(sql)
                .WithTimeout(0)
                .Execute();
        }
        /// <summary>
        /// Counts language items once each rather than once per match. An item is included when any
        /// of its languages matches a definition with IncludeItems 1 or null. It is excluded when
        /// some language matches an excluding definition and none matches an including or null one,
        /// the same rule GetItemsExcludedQuery applies. Items with no matched language count in
        /// neither. The constant zero row makes all eight counters get written even without
        /// definitions.
        /// </summary>
        private void UpdateLanguageFilterStatistics()
        {
            string sqlSalt = @"
-- Calculate the totals for the filter and store into a temp table
DECLARE @FilterTempTotals TABLE (FilterType varchar(100), CacheValue bigint, CacheName varchar(100));

;WITH 
BaseData ( FilterType, 
      {0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
      {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize )
AS
(
    SELECT IncItems.FilterType, 
        CAST(COALESCE(COUNT(IncItems.Id), 0) as bigint), 
        CAST(COALESCE(SUM(IncItems.Size), 0) as bigint), 
        CAST(COALESCE(SUM(IncItems.FamilyCount), 0) as bigint), 
        CAST(COALESCE(SUM(IncItems.FamilySize), 0) as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint)
    FROM InventoryItems II 
        JOIN (SELECT DISTINCT DEF.[FilterType], II.[Id], II.[Size], II.[FamilyCount], II.[FamilySize]
              FROM InventoryItems II
                JOIN InventoryItemLanguages IL ON II.[Id] = IL.[InventoryID]
                JOIN FilterDefinitions DEF ON DEF.[FilterType] = '{0}' AND DEF.[ValueID] = IL.[LanguageID]
              WHERE II.[IsFilterable] = 1
                AND (DEF.[IncludeItems] = 1 OR DEF.[IncludeItems] IS NULL)
             ) IncItems
             ON II.Id = IncItems.Id
    
    GROUP BY IncItems.FilterType

    UNION

    SELECT ExcItems.FilterType, 
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(0 as bigint),
        CAST(COALESCE(COUNT(ExcItems.Id), 0) as bigint), 
        CAST(COALESCE(SUM(ExcItems.Size), 0) as bigint), 
        CAST(COALESCE(SUM(ExcItems.FamilyCount), 0) as bigint), 
        CAST(COALESCE(SUM(ExcItems.FamilySize), 0) as bigint)
    FROM InventoryItems II 
        JOIN (SELECT DISTINCT DEF.[FilterType], II.[Id], II.[Size], II.[FamilyCount], II.[FamilySize]
              FROM InventoryItems II
                JOIN InventoryItemLanguages IL ON II.[Id] = IL.[InventoryID]
                JOIN FilterDefinitions DEF ON DEF.[FilterType] = '{0}' AND DEF.[ValueID] = IL.[LanguageID]
              WHERE II.[IsFilterable] = 1
                AND DEF.[IncludeItems] = 0
                AND NOT EXISTS (SELECT * FROM InventoryItemLanguages IL2 
                      JOIN FilterDefinitions FD2 ON FD2.[FilterType] = '{0}' AND FD2.[ValueID] = IL2.[LanguageID]
                      WHERE IL2.InventoryID = II.Id
                        AND (FD2.[IncludeItems] = 1 OR FD2.[IncludeItems] IS NULL))
             ) ExcItems
             ON II.Id = ExcItems.Id
    GROUP BY ExcItems.FilterType

    UNION
    SELECT '{0}', 0, 0, 0, 0, 0, 0, 0, 0
)
,TotalsData (FilterType, 
      {0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
      {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize )
AS
(
    SELECT FilterType, 
      SUM({0}_ItemsIncludedCount), SUM({0}_ItemsIncludedSize), SUM({0}_ItemsIncludedFamilyCount), SUM({0}_ItemsIncludedFamilySize),
      SUM({0}_ItemsExcludedCount), SUM({0}_ItemsExcludedSize), SUM({0}_ItemsExcludedFamilyCount), SUM({0}_ItemsExcludedFamilySize)
    FROM BaseData
    GROUP BY FilterType
)
,PivotData (FilterType, CacheValue, CacheName) AS
(
    SELECT * FROM TotalsData
    UNPIVOT
    (
        CacheValue FOR CacheName IN ({0}_ItemsIncludedCount, {0}_ItemsIncludedSize, {0}_ItemsIncludedFamilyCount, {0}_ItemsIncludedFamilySize,
                                     {0}_ItemsExcludedCount, {0}_ItemsExcludedSize, {0}_ItemsExcludedFamilyCount, {0}_ItemsExcludedFamilySize)
    ) AS PD
)
INSERT INTO @FilterTempTotals (FilterType, CacheValue, CacheName) 
    SELECT FilterType, SUM(CacheValue), CacheName 
    FROM PivotData
    GROUP BY FilterType, CacheName 

-- Upsert the values into the cache table. These should really be columns in a Filters table instead of rows in some *temporary* cache table
UPDATE CCI
SET[Value] = CAST(CAST(PVT.CacheValue AS NVARCHAR(20)) AS ntext), 
    [LastMod] = GETUTCDATE()
FROM CaseCacheItems CCI
   JOIN @FilterTempTotals PVT ON CCI.[Name] = PVT.[CacheName];

INSERT INTO CaseCacheItems([Name], [Value], [LastMod])
SELECT[CacheName], CAST(CAST([CacheValue] AS NVARCHAR(20)) AS ntext), GETUTCDATE()
FROM @FilterTempTotals FTT
WHERE NOT EXISTS(SELECT* FROM CaseCacheItems WHERE [Name] = [CacheName]);
";
            // The language filter's name fills every {0}, so its counters follow the same naming
            // that CreateAndInitializeFiltersForNewCase seeds from FilterCounters.
            string sql = string.Format(sqlSalt, FilterValues.LanguageFilter);
            Qex.ReturnsNothing()
                .WithText(sql)
                .WithTimeout(0)
                .Execute();
        }
        #endregion
    }
}
