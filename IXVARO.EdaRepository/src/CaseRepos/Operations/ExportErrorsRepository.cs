/*
 * Reads and writes rows of the ExportErrors table through one QueryExecutor, mostly as scalar or
 * collection queries scoped to a single export. The filtered queries are written as SQL templates
 * holding two marker strings, and GetFilteredErrorsQuery replaces those markers with extra joins
 * and an AND-joined list of conditions built from the exception filters and the
 * includeFilteredDocuments flag. Many methods take an excludeItems flag that appends a condition
 * leaving out rows whose ExcludeItem is 1, and ExcludeItems is the method that sets that column.
 * Three private parsers turn reader rows into result objects, so each SELECT list must keep the
 * column names its parser reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Exports;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using static IXVARO.EdaData.EnumExtensions;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	/// <summary>
	/// Implements the IExportErrorsRepository methods with query executors.
	/// </summary>
	internal sealed class ExportErrorsRepository : IExportErrorsRepository
	{
		/// <summary>
		/// Marker that GetFilteredErrorsQuery replaces with its extra joins; a template passed
		/// there must contain it verbatim, since string Replace leaves the text unchanged when the
		/// marker is absent.
		/// </summary>
		private const string ExportErrorJoinsToInsert = "=====JOINS TO INSERT=====";
		/// <summary>
		/// Marker for the WHERE conditions; each template puts it right after WHERE, and the
		/// replacement is never empty because the caller's base condition is always the first
		/// entry.
		/// </summary>
		private const string ExportErrorWhereClauseToInsert = "=====WHERE CLAUSE TO INSERT=====";
		/// <summary>
		/// The single executor every query in this class runs through, supplied by the constructor.
		/// </summary>
		private readonly QueryExecutor Qex;

		internal ExportErrorsRepository(QueryExecutor qex)
		{
			Qex = qex;
		}
		/// <summary>
		/// True when any error row in the table, across all exports, has ExcludeItem = 1; the CASE
		/// EXISTS form makes the scalar either 1 or 0.
		/// </summary>
		public bool AnyExcludedItems() =>
			Qex.ReturnsScalar<int>().WithText(@"SELECT CASE
                                    WHEN EXISTS (SELECT TOP 1 1 FROM [dbo].[ExportErrors]
                                    WHERE [ExcludeItem] = 1) THEN 1
                                ELSE 0
                                END").Execute() == 1;

		/// <summary>
		/// Tells whether the export has at least one error left after the filters, using the same
		/// CASE EXISTS form as AnyExcludedItems.
		/// </summary>
		public bool AnyFilteredExportErrors(int exportId, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false)
		{
			var excludeItemsClause = excludeItems ? "AND ee.[ExcludeItem] <> 1" : string.Empty;

			// The conditions GetFilteredErrorsQuery may add refer to alias ii, so the join is
			// present whenever filters are given or filtered documents are left out; a non-null
			// but empty filter list still adds it, which drops errors with no inventory item.
			var innerJoins = exceptionFilters != null || !includeFilteredDocuments
				? @"INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId]"
				: string.Empty;

			var query = $@"
SELECT CASE
    WHEN EXISTS (SELECT TOP 1 1 FROM [dbo].[ExportErrors] ee 
    {innerJoins}
    {ExportErrorJoinsToInsert}
    WHERE {ExportErrorWhereClauseToInsert} 
    {excludeItemsClause} ) THEN 1
ELSE 0
END";

			// Example: one Custodian filter with value 3 turns the WHERE into "(ee.[ExportId] =
			// @exportId) AND (ii.[CustodianId] IN (3))".
			query = GetFilteredErrorsQuery(query, @"(ee.[ExportId] = @exportId)", exceptionFilters, includeFilteredDocuments);

			return Qex.ReturnsScalar<int>().WithText(query).AddIntParameter("@exportId", exportId).Execute() == 1;
		}

		/// <summary>
		/// Marks as excluded every error row, in any export, whose InventoryId is in the list, by
		/// joining the table-valued list parameter; a null or empty list returns before any
		/// database call.
		/// </summary>
		public void ExcludeItems(IEnumerable<int> inventoryIds)
		{
			if (inventoryIds.IsNullOrEmpty())
				return;

			Qex.ReturnsNothing().WithText(
					@"UPDATE [dbo].[ExportErrors] 
                            SET [ExcludeItem] = 1 
                            FROM [dbo].[ExportErrors] EE
                            INNER JOIN @inventoryIds Ids ON Ids.[Value] = EE.[InventoryId]")
				.AddIntListParameter("@inventoryIds", inventoryIds)
				.Execute();
		}

		/// <summary>
		/// Loads every row of ExportErrors, with no filter and no ordering.
		/// </summary>
		public ICollection<ExportError> GetAllExportErrors() =>
			Qex.ReturnsCollection(ParseExportError).WithText(@"
SELECT [Id], [ExportId], [InventoryId], [Category], [Message], [Detail], [Data], [Created], [DeletePending], [ExcludeItem]
FROM [dbo].[ExportErrors]
").Execute();

		/// <summary>
		/// Counts the export's error rows without any join, so errors lacking an inventory item are
		/// counted too.
		/// </summary>
		public int GetCountOfExportErrors(int exportId, bool excludeItems = false)
		{
			var excludeItemsClause = excludeItems ? "AND [ExcludeItem] <> 1" : string.Empty;
			var query = @"SELECT COUNT(*) FROM [dbo].[ExportErrors] WHERE [ExportId] = @exportId " + excludeItemsClause;
			return Qex.ReturnsScalar<int>().WithText(query).AddIntParameter("@exportId", exportId).Execute();
		}

		/// <summary>
		/// Groups the export's errors by custodian or by file type and returns each value's id,
		/// description and error count.
		/// </summary>
		public IEnumerable<ExceptionFilterValue> GetExceptionFilterValues(int exportId, ExceptionFilterType filterType, bool excludeItems = false)
		{
			// Reads the three aliases that both queries below produce.
			static ExceptionFilterValue ParseExceptionFilterValue(DbDataReader r) =>
				new ExceptionFilterValue(r.GetInt32("filterValueId"), r.GetString("filterValueDescription"), r.GetInt32("filterValueCount"));

			var excludeItemsClause = excludeItems ? "AND ee.[ExcludeItem] <> 1" : string.Empty;

			// Both queries inner join InventoryItems, so an error whose inventory item is missing
			// falls into no group.
			var getCustodianFilterValuesQuery = @"
SELECT ii.[CustodianId] AS [filterValueId], c.[Name] AS [filterValueDescription], COUNT(*) AS [filterValueCount]
FROM [dbo].[ExportErrors] AS ee
INNER JOIN [dbo].[InventoryItems] AS ii ON ii.[Id] = ee.[InventoryId]
INNER JOIN [dbo].[Custodians] AS c ON c.[Id] = ii.[CustodianId]
WHERE ee.[ExportId] = @exportId
" + excludeItemsClause + @"
GROUP BY ii.[CustodianId], c.[Name]
";
			var getFileTypeFilterValuesQuery = @"
SELECT ii.[FileType] AS [filterValueId], ii.[FileTypeDesc] AS [filterValueDescription], COUNT(*) AS [filterValueCount] 
FROM [dbo].[ExportErrors] AS ee
INNER JOIN [dbo].[InventoryItems] AS ii ON ii.[Id] = ee.[InventoryId]
WHERE ee.[ExportId] = @exportId
" + excludeItemsClause + @"
GROUP BY ii.[FileType], ii.[FileTypeDesc]
";

			switch (filterType)
			{
				case ExceptionFilterType.Custodian:
					return Qex.ReturnsCollection(ParseExceptionFilterValue)
						.WithText(getCustodianFilterValuesQuery)
						.AddIntParameter("@exportId", exportId)
						.Execute();
				case ExceptionFilterType.FileType:
					return Qex.ReturnsCollection(ParseExceptionFilterValue)
						.WithText(getFileTypeFilterValuesQuery)
						.AddIntParameter("@exportId", exportId)
						.Execute();
				// Any other filter type, such as ImportSession or Source, returns an empty list
				// without querying.
				default:
					return new List<ExceptionFilterValue>();
			}
		}

		/// <summary>
		/// Returns errors from all exports that have ExcludeItem = 1, highest id first. Directories
		/// is matched through a subquery that looks up the item's DirectoryId again, and the
		/// ExportItems join matches both export and item, so an error with no ExportItems row for
		/// its own export is left out.
		/// </summary>
		public ICollection<ExportErrorJoin> GetExcludedExportErrors() =>
			Qex.ReturnsCollection(ParseExportErrorJoin).WithText(@"
SELECT ee.[InventoryId], ee.[Category], ee.[Message], ee.[Detail], ee.[Created], ii.[CompositeName], ii.[Filename], ii.[SourceId], ei.[ExportNumber], d.[Path]
FROM [dbo].[ExportErrors] ee
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId]
INNER JOIN [dbo].[Directories] d 
    ON ((SELECT ii2.[DirectoryId] FROM [dbo].[InventoryItems] ii2 WHERE ii2.[Id] = ee.[InventoryId])) = d.[Id]
INNER JOIN [dbo].[ExportItems] ei ON ee.[ExportId] = ei.[ExportID] AND ee.[InventoryId] = ei.[InventoryItemID]
WHERE ee.[ExcludeItem] = 1
ORDER BY ee.[Id] DESC
").Execute();

		/// <summary>
		/// Matches on both keys, so an error id that belongs to another export finds no row.
		/// </summary>
		public ExportError GetExportErrorById(int exportErrorId, int exportId) =>
			Qex.ReturnsScalar(ParseExportError)
				.WithText(@"
SELECT ee.[Id], ee.[ExportId], ee.[InventoryId], ee.[Category], ee.[Message], ee.[Detail], ee.[Data], ee.[Created], ee.[DeletePending], ee.[ExcludeItem]
FROM [dbo].[ExportErrors] ee
WHERE [Id] = @exportErrorId AND [ExportId] = @exportId
")
				.AddIntParameter("@exportErrorId", exportErrorId)
				.AddIntParameter("@exportId", exportId)
				.Execute();

		/// <summary>
		/// Aggregates CHECKSUM over every column of the export's rows; a change to any row usually
		/// changes the value, but equal values do not prove the rows are identical.
		/// </summary>
		public long GetExportErrorChecksum(int exportId, bool excludeItems = false)
		{
			var excludeItemsClause = excludeItems ? " AND [ExcludeItem] <> 1" : string.Empty;
			string query = $"SELECT CHECKSUM_AGG(CHECKSUM(*)) FROM [dbo].[ExportErrors] WHERE [ExportId] = {exportId}{excludeItemsClause}";
			// The aggregate is read as a 32-bit int and widened to the long return type.
			return Qex.ReturnsScalar(r => r.GetInt32(0, 0)).WithText(query).Execute();
		}

		/// <summary>
		/// Same columns and joins as GetExcludedExportErrors, but for one export and including
		/// excluded rows, highest id first.
		/// </summary>
		public ICollection<ExportErrorJoin> GetExportErrorDataForReport(int exportId) =>
			Qex.ReturnsCollection(ParseExportErrorJoin).WithText(@"
SELECT ee.[InventoryId], ee.[Category], ee.[Message], ee.[Detail], ee.[Created], ii.[CompositeName], ii.[Filename], ii.[SourceId], ei.[ExportNumber], d.[Path]
FROM [dbo].[ExportErrors] ee
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId]
INNER JOIN [dbo].[Directories] d 
    ON ((SELECT ii2.[DirectoryId] FROM [dbo].[InventoryItems] ii2 WHERE ii2.[Id] = ee.[InventoryId])) = d.[Id]
INNER JOIN [dbo].[ExportItems] ei ON ee.[ExportId] = ei.[ExportID] AND ee.[InventoryId] = ei.[InventoryItemID]
WHERE ee.[ExportId] = @exportId
ORDER BY ee.[Id] DESC
")
				.AddIntParameter("@exportId", exportId)
				.Execute();

		/// <summary>
		/// Maps each error id to its item's file name. The LEFT join keeps errors with no inventory
		/// item, whose name is read with GetStringNullable; ids with no error row are absent, and
		/// the ids must be distinct because ToDictionary throws on a repeated key.
		/// </summary>
		public IDictionary<int, string> GetFileNamesForErrors(IEnumerable<int> exportErrorIds)
		{
			if (exportErrorIds.IsNullOrEmpty())
				return new Dictionary<int, string>();

			return Qex.ReturnsCollection(r => (r.GetInt32("Id"), r.GetStringNullable("Filename"))).WithText(@"
SELECT ee.[Id], ii.[Filename]
FROM [dbo].[ExportErrors] ee
LEFT OUTER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId]
INNER JOIN @idList ids ON ee.[Id] = ids.[Value]
")
				.AddIntListParameter("@idList", exportErrorIds).Execute().ToDictionary(x => x.Item1, x => x.Item2);
		}

		/// <summary>
		/// Keyset paging: returns up to pageSize errors with ids above lastReturnedId, in id order,
		/// so passing the last id of one page fetches the next. Example: pageSize 50 and
		/// lastReturnedId 120 give the first 50 matching ids above 120. The ii join is always
		/// present here, so any condition on ii works.
		/// </summary>
		public IEnumerable<ExportError> GetFilteredErrors(int exportId, int lastReturnedId, int pageSize, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false)
		{
			var excludeItemsClause = excludeItems ? "AND ee.[ExcludeItem] <> 1" : string.Empty;
			// pageSize is written into TOP directly and is also passed on as the row estimate.
			var query = $@"
SELECT TOP({pageSize}) ee.[Id], ee.[ExportId], ee.[InventoryId], ee.[Category], ee.[Message], ee.[Detail], ee.[Data], ee.[Created], ee.[DeletePending], ee.[ExcludeItem]
FROM [dbo].[ExportErrors] ee 
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId] 
{ExportErrorJoinsToInsert}
WHERE {ExportErrorWhereClauseToInsert}
{excludeItemsClause}
ORDER BY ee.[Id] 
";
			query = GetFilteredErrorsQuery(query, @"(ee.[ExportId] = @exportId) AND (ee.[Id] > @lastReturnedId)", exceptionFilters, includeFilteredDocuments);

			return Qex.ReturnsCollection(ParseExportError).WithText(query)
				.AddIntParameter("@exportId", exportId)
				.AddIntParameter("@lastReturnedId", lastReturnedId)
				.WithEstimatedNumberReturnedRows(pageSize)
				.Execute();
		}
		/// <summary>
		/// Counts the export's errors after filtering. When the filter list holds exactly one
		/// element and it is a Source filter, Sources is joined and s.[Id] must equal its value;
		/// GetFilteredErrorsQuery itself adds nothing for Source filters.
		/// </summary>
		public int GetFilteredErrorsCount(int exportId, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false)
		{
			var excludeItemsClause = excludeItems ? "AND ee.[ExcludeItem] <> 1" : string.Empty;

			// The ii alias is referenced by the filter conditions and by the IsFilteredFamily
			// condition. The joins are left out only when exceptionFilters is null and
			// includeFilteredDocuments is true, since then nothing refers to ii.
			var joinInventoryItems = exceptionFilters != null || !includeFilteredDocuments;
			// Example: [Source 7] adds " AND s.[Id] = 7", while [Source 7, Custodian 2] adds no
			// source condition and filters only by custodian.
			var isSourceFilter = joinInventoryItems && exceptionFilters != null
						  && exceptionFilters.Count() == 1 && exceptionFilters.First().FilterType == ExceptionFilterType.Source;
			var innerJoins = joinInventoryItems ? @"INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId]" : string.Empty;
			// This join uses alias s, as does the ImportSession join in GetFilteredErrorsQuery;
			// isSourceFilter is only true when no ImportSession filter exists, so s is never
			// declared twice.
			var excludeJoins = isSourceFilter ? @"INNER JOIN [dbo].[Sources] s ON s.[Id] = ii.[SourceId]" : string.Empty;

			var sourceExcludeCondition = isSourceFilter ? $" AND s.[Id] = {exceptionFilters.First().FilterValueID}" : string.Empty;

			var baseQueryString = $@"
SELECT COUNT(*)
FROM [dbo].[ExportErrors] ee 
{innerJoins}
{excludeJoins}
{ExportErrorJoinsToInsert}
WHERE {ExportErrorWhereClauseToInsert} 
{excludeItemsClause}
";

			// Export id and source id are written into the text, so this query binds no
			// parameters.
			var baseWhereStatements = $"ee.[ExportId] = {exportId}{sourceExcludeCondition}";

			string query = GetFilteredErrorsQuery(baseQueryString, baseWhereStatements, exceptionFilters, includeFilteredDocuments);

			return Qex.ReturnsScalar<int>().WithText(query).Execute();
		}

		/// <summary>
		/// Report rows for the export's filtered errors, newest Created first. When errorIdsToSkip
		/// is non-empty, only errors whose ids are in it are returned; null or empty adds no id
		/// condition.
		/// </summary>
		public ICollection<ExportErrorJoin> GetFilteredExportErrorDataForReport(int exportId, IEnumerable<ExceptionFilter> exceptionFilters, IEnumerable<int> errorIdsToSkip, bool includeFilteredDocuments, bool excludeItems = false)
		{

			var excludeItemsClause = excludeItems ? "AND ee.[ExcludeItem] <> 1" : string.Empty;
			var baseQueryString = $@"
SELECT ee.[InventoryId], ee.[Category], ee.[Message], ee.[Detail], ee.[Created], ii.[CompositeName], ii.[Filename], ii.[SourceId], ei.[ExportNumber], d.[Path] 
FROM [dbo].[ExportErrors] ee 
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId] 
INNER JOIN [dbo].[Directories] d 
    ON ((SELECT ii2.[DirectoryId] FROM [dbo].[InventoryItems] ii2 WHERE ii2.[Id] = ee.[InventoryId])) = d.[Id] 
INNER JOIN [dbo].[ExportItems] ei ON ee.[ExportId] = ei.[ExportID] AND ee.[InventoryId] = ei.[InventoryItemID] 
{ExportErrorJoinsToInsert}
WHERE {ExportErrorWhereClauseToInsert} 
{excludeItemsClause}
ORDER BY ee.[Created] DESC
";
			var baseWhereClause = @"(ee.[ExportId] = @exportId)";
			if (!errorIdsToSkip.IsNullOrEmpty())
			{
				// Example: ids 4 and 9 append " AND (ee.[Id] IN (4,9))".
				baseWhereClause += $" AND (ee.[Id] IN ({string.Join<int>(",", errorIdsToSkip)}))";
			}

			string query = GetFilteredErrorsQuery(baseQueryString, baseWhereClause, exceptionFilters, includeFilteredDocuments);

			return Qex.ReturnsCollection(ParseExportErrorJoin).WithText(query).AddIntParameter("@exportId", exportId).Execute();
		}

		/// <summary>
		/// Returns the export's highest error id, optionally ignoring excluded rows; TOP 1 with
		/// descending order picks it.
		/// </summary>
		public int GetLastExportErrorId(int exportId, bool excludeItems = false)
		{
			var excludeItemsClause = excludeItems ? "AND [ExcludeItem] <> 1" : string.Empty;
			var query = $@"SELECT TOP 1 [Id] FROM [dbo].[ExportErrors] 
WHERE [ExportId] = {exportId}
{excludeItemsClause}
ORDER BY [Id] DESC";

			return Qex.ReturnsScalar(r => r.GetInt32(0, 0)).WithText(query).Execute();
		}

		/// <summary>
		/// Offset paging over the export's errors in id order, with pageNumber counting from 1.
		/// </summary>
		public ICollection<ExportErrorDisplayData> GetPagedExportErrorsByExportId(int pageNumber, int numberOfItemsPerPage, int exportId, bool excludeItems = false)
		{
			var excludeItemsClause = excludeItems ? "AND ee.[ExcludeItem] <> 1" : string.Empty;
			// The inner joins to ExportItems and Sources drop any error whose inventory item has
			// no row in either table. The ExportItems join also matches on ExportId, so each error
			// appears once with the export number of its own export.
			var query = @"
SELECT ee.[Id], ee.[ExportId], ee.[InventoryId], ee.[Category], ee.[Message], ee.[Detail], ee.[Data], ee.[Created], ee.[DeletePending], ei.[ExportNumber], s.[Label]
FROM [dbo].[InventoryItems] ii
  INNER JOIN [dbo].[ExportErrors] ee ON ii.[Id] = ee.[InventoryId] 
  JOIN [dbo].[ExportItems] ei ON ii.[Id] = ei.[InventoryItemID] AND ei.[ExportID] = ee.[ExportId] 
  JOIN [dbo].[Sources] s ON ii.[SourceId] = s.[Id] 
WHERE ee.[ExportId] = @exportId 
" + excludeItemsClause + @"
ORDER BY ee.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
";
			// Example: pageNumber 3 with 25 per page gives startingIndex 50, so rows 51 to 75 are
			// fetched; a pageNumber below 1 gives a negative offset, which SQL Server rejects.
			int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

			return Qex.ReturnsCollection(ParseExportErrorDisplayData).WithText(query)
				.AddIntParameter("@exportId", exportId)
				.AddIntParameter("@startingIndex", startingIndex)
				.AddIntParameter("@countOfRows", numberOfItemsPerPage)
				.WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
				.Execute();
		}

		/// <summary>
		/// Report rows for the given error ids within the export, newest Created first; the ids are
		/// written into the IN list as text.
		/// </summary>
		public ICollection<ExportErrorJoin> GetSelectedErrors(int exportId, IEnumerable<int> errorIdsToSave)
		{
			var ids = string.Join(",", errorIdsToSave);
			var query = string.Format(@"
SELECT ee.[InventoryId], ee.[Category], ee.[Message], ee.[Detail], ee.[Created], ii.[CompositeName], ii.[Filename], ii.[SourceId], ei.[ExportNumber], d.[Path]
FROM [dbo].[ExportErrors] ee
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ee.[InventoryId]
INNER JOIN [dbo].[Directories] d 
    ON ((SELECT ii2.[DirectoryId] FROM [dbo].[InventoryItems] ii2 WHERE ii2.[Id] = ee.[InventoryId])) = d.[Id]
INNER JOIN [dbo].[ExportItems] ei ON ee.[ExportId] = ei.[ExportID] AND ee.[InventoryId] = ei.[InventoryItemID]
WHERE ee.[ExportId] = @exportId AND ee.[Id] IN ({0})
ORDER BY ee.[Created] DESC
", ids);
			return Qex.ReturnsCollection(ParseExportErrorJoin).WithText(query).AddIntParameter("@exportId", exportId).Execute();
		}

		/// <summary>
		/// Inserts one error row and sets ErrorCount to 1 on the matching ExportItems row, both in
		/// one command. The category is stored as the enum's name, which the parsers below turn
		/// back into ExportErrorCategory.
		/// </summary>
		public void LogExportError(int exportId, int inventoryId, ExportErrorCategory category, string message, string detail, string data)
		{
			const string query = @"
INSERT INTO [dbo].[ExportErrors] ([ExportId], [InventoryId], [Category], [Message], [Detail], [Data]) 
VALUES (@exportId, @inventoryId, @category, @message, @detail, @data);
UPDATE [dbo].[ExportItems] 
SET [ErrorCount]=1 
WHERE [ExportId]=@exportid AND [InventoryItemId]=@inventoryId
";

			Qex.ReturnsNothing()
				.WithText(query)
				.AddIntParameter("@exportId", exportId)
				.AddIntParameter("@inventoryId", inventoryId)
				.AddStringParameter("@category", category.ToString())
				.AddStringParameter("@message", message)
				.AddStringParameter("@detail", detail)
				.AddStringParameter("@data", data)
				.Execute();
		}

		/// <summary>
		/// Inserts one error row per inventory id, all sharing category, message, detail and data,
		/// then adds 1 to ErrorCount and sets IsExported on each matching ExportItems row of the
		/// export. A null or empty list returns before any database call.
		/// </summary>
		public void LogExportErrors(int exportId, IEnumerable<int> inventoryIds, ExportErrorCategory category, string message, string detail, string data)
		{
			if (inventoryIds.IsNullOrEmpty())
				return;

			string query = @"
;INSERT INTO [dbo].[ExportErrors] ([ExportId], [InventoryId], [Category], [Message], [Detail], [Data]) 
SELECT @exportId, IDS.[Value] as InputInventoryId, @category, @message, @detail, @data
FROM @idList IDS

;UPDATE EI
SET EI.[ErrorCount]=EI.[ErrorCount]+1, EI.[IsExported]=1
FROM [dbo].[ExportItems] EI
    JOIN @idList IDS ON EI.InventoryItemID = IDS.[Value]
WHERE [ExportId]=@exportid 
";

			Qex.ReturnsNothing()
				.WithText(query)
				.AddIntParameter("@exportId", exportId)
				.AddIntListParameter("@idList", inventoryIds)
				.AddStringParameter("@category", category.ToString())
				.AddStringParameter("@message", message)
				.AddStringParameter("@detail", detail)
				.AddStringParameter("@data", data)
				.Execute();
		}
		/// <summary>
		/// Fills a template's two markers. Custodian and FileType filters become IN lists on ii
		/// columns, and ImportSession filters add a Sources join aliased s plus an IN on
		/// ImportSessionId. Values of one type therefore combine as OR, while the types combine as
		/// AND, and other filter types add nothing here.
		/// </summary>
		private static string GetFilteredErrorsQuery(string baseQueryString, string baseWhereStatements,
			IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments)
		{
			var baseInnerJoins = new List<string>();
			var whereStatement = new List<string>
			{
				baseWhereStatements
			};

			if (!exceptionFilters.IsNullOrEmpty())
			{
				int[] custodianIds = exceptionFilters.Where(p => p.FilterType == ExceptionFilterType.Custodian).Select(p => p.FilterValueID).ToArray();
				if (custodianIds.Any())
				{
					whereStatement.Add(@"(ii.[CustodianId] IN (" + string.Join(",", custodianIds.Select(x => x.ToString())) + "))");
				}
				int[] fileTypes = exceptionFilters.Where(p => p.FilterType == ExceptionFilterType.FileType).Select(p => p.FilterValueID).ToArray();
				if (fileTypes.Any())
				{
					whereStatement.Add(@"(ii.[FileType] IN (" + string.Join(",", fileTypes.Select(x => x.ToString())) + "))");
				}
				int[] importSessions = exceptionFilters.Where(p => p.FilterType == ExceptionFilterType.ImportSession).Select(p => p.FilterValueID).ToArray();
				if (importSessions.Any())
				{
					baseInnerJoins.Add(@"INNER JOIN [dbo].[Sources] AS s ON s.[Id] = ii.[SourceId] ");
					whereStatement.Add(@"(s.[ImportSessionId] IN (" + string.Join(",", importSessions.Select(x => x.ToString())) + "))");
				}
			}

			// Keeps only errors whose inventory item has IsFilteredFamily = 1 or has no item at
			// all.
			if (!includeFilteredDocuments)
			{
				whereStatement.Add(@"(ii.[Id] IS NULL OR ii.[IsFilteredFamily] = 1)");
			}

			string whereCondition = string.Join(" AND ", whereStatement);
			// Joins are placed one per line; without ImportSession filters the join marker becomes
			// empty text.
			string query = string.Join(Environment.NewLine, baseInnerJoins);

			return baseQueryString.Replace(ExportErrorJoinsToInsert, query).Replace(ExportErrorWhereClauseToInsert, whereCondition);
		}

		/// <summary>
		/// Needs every column up to ExcludeItem, so only queries that select all of them can use
		/// it.
		/// </summary>
		private static ExportError ParseExportError(DbDataReader r) =>
			new ExportError
			{
				Id = r.GetInt32("Id"),
				ExportId = r.GetInt32("ExportId"),
				InventoryId = r.GetInt32("InventoryId"),
				Category = r.GetEnumFromString<ExportErrorCategory>("Category"),
				Message = r.GetString("Message"),
				Detail = r.GetString("Detail"),
				Data = r.GetString("Data"),
				Created = r.GetDateTime("Created"),
				DeletePending = r.GetInt32("DeletePending"),
				ExcludeItem = r.GetBoolean("ExcludeItem")
			};

		/// <summary>
		/// Reads ExportNumber and Label from the paged query's joins in place of ExcludeItem, which
		/// that query does not select.
		/// </summary>
		private static ExportErrorDisplayData ParseExportErrorDisplayData(DbDataReader r) =>
			new ExportErrorDisplayData
			{
				Id = r.GetInt32("Id"),
				ExportId = r.GetInt32("ExportId"),
				InventoryId = r.GetInt32("InventoryId"),
				Category = r.GetEnumFromString<ExportErrorCategory>("Category"),
				Message = r.GetString("Message"),
				Detail = r.GetString("Detail"),
				Data = r.GetString("Data"),
				Created = r.GetDateTime("Created"),
				DeletePending = r.GetInt32("DeletePending"),
				ExportNumber = r.GetString("ExportNumber"),
				SourceLabel = r.GetString("Label")
			};

		/// <summary>
		/// Reads Category as a string and converts it with ToExportErrorCategory instead of
		/// GetEnumFromString; these rows carry no error Id.
		/// </summary>
		private static ExportErrorJoin ParseExportErrorJoin(DbDataReader r) =>
			new ExportErrorJoin
			{
				InventoryId = r.GetInt32("InventoryId"),
				Category = r.GetString("Category").ToExportErrorCategory(),
				Message = r.GetString("Message"),
				Detail = r.GetString("Detail"),
				Created = r.GetDateTime("Created"),
				CompositeName = r.GetString("CompositeName"),
				Filename = r.GetString("Filename"),
				SourceId = r.GetInt32("SourceId"),
				ExportNumber = r.GetString("ExportNumber"),
				Path = r.GetString("Path")
			};
	}
}
