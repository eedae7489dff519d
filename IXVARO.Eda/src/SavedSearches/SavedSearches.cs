/*
 * Manages a case's saved searches. It reads and writes their rows, keeps each search's Status in
 * step with filter, index, option and indexer changes, runs searches in batches ordered by their
 * dependencies, and computes statistics on how their stored results overlap. Status drives the
 * flow: edits and upstream changes move Completed rows to OutOfDate, MarkSearchesForExecute moves
 * eligible rows to Ready and queues a search workflow, and Execute clears old results, runs each
 * Ready search whose filter searches are Completed, and writes Completed or Error back through
 * UpdateOrAdd. Most reads call SetSearchesOutOfDate first, so the statuses they return reflect the
 * latest timestamps. Each search's item set comes from GetItemsToIncludeInThisSearch, which
 * narrows the case's searchable items by date range and include or exclude filters. Progress and
 * per-search results leave through the OnExecutionInfo event.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Search;
using IXVARO.Eda.Searches;
using IXVARO.Eda.Tagging;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Tagging;
using IXVARO.EdaRepository;
using IXVARO.EdaCommon.Util;
using VELMELIA.GenUtils.Sql;
using System.Data;
using Microsoft.Data.SqlClient;

namespace IXVARO.Eda.SavedSearches
{
	public class SavedSearches
	{
		/// <summary>
		/// Handler signature for OnExecutionInfo. A call carries either a progress message in Text
		/// or, once a single search has finished, its ID, result count and elapsed time.
		/// </summary>
		public delegate void OnExecutionInfoDelegate(SearchExecutionInfo searchExecutionInfo);

		/// <summary>
		/// Raised from inside the Parallel.ForEach body of the private Execute overload. Handlers
		/// can therefore run on several worker threads at the same time, as well as on the thread
		/// that called Execute.
		/// </summary>
		public event OnExecutionInfoDelegate OnExecutionInfo;

		private readonly IEdaCase EdaCase;
		/// <summary>
		/// Written to Errors when indexing is off. The parameterless SetSearchesByIndexerStatus
		/// also matches on this exact text to find rows that errored only because indexing was off.
		/// Changing the wording leaves rows written earlier stuck in Error.
		/// </summary>
		private const string IndexerDisabledMessage = "Indexing and search have been disabled for this case.";
		/// <summary>
		/// Fluent query builder bound to the case's underlying database. Methods that use it take
		/// their connection from there. The other methods open their own SqlConnection from the
		/// connector's connection string.
		/// </summary>
		private readonly QueryExecutor Qex;

		public SavedSearches(IEdaCase edaCase)
		{
			EdaCase = edaCase;
			Qex = QueryStart.WithDatabase(EdaCase.UnderlyingDb);
		}

		/// <summary>
		/// Wraps the case tagging model in UntaggedTagModelDecorator, whose untagged filter ID and
		/// GetUntaggedInventoryItemIds serve the tag filter. A new wrapper is created on every
		/// access.
		/// </summary>
		private IEdaTaggingModel TaggingModel => new UntaggedTagModelDecorator(EdaCase.TaggingModel);

		public SavedSearch GetSavedSearch(int id)
		{
			// Refreshes statuses first, so a search whose filters, index or options changed since
			// it last ran comes back as OutOfDate rather than Completed.
			SetSearchesOutOfDate();
			SavedSearch savedSearch = EdaCase.SavedSearchModel.GetSavedSearch(id);
			// The model can return null for an unknown ID. HasTags is filled only for a search
			// that was found, and null is passed straight to the caller.
			if (savedSearch != null)
			{
				savedSearch.HasTags = TaggingModel.IsTagged(savedSearch);
			}
			return savedSearch;
		}

		/// <summary>
		/// Returns the all saved SavedSearches.  including any saved search that may be out of date or has errors.
		/// </summary>
		/// <returns>Ienumerable list of saved search.</returns>
		public ICollection<SavedSearch> GetAllSavedSearches()
		{
			// Statuses are refreshed before loading, so every returned search already reflects
			// stale-timestamp checks.
			SetSearchesOutOfDate();
			var savedSearches = EdaCase.SavedSearchModel.GetAllSavedSearches();
			// A single lookup returns the IDs of all tagged searches, so tagging is not queried
			// once per search. HasTags is then set by membership in that set.
			var searchesWithTags = TaggingModel.GetTaggedSearchIds(savedSearches);
			foreach (var ss in savedSearches)
			{
				ss.HasTags = searchesWithTags.Contains(ss.ID);
			}
			return savedSearches;
		}

		/// <summary>
		/// Return all saved searches that are tagged with a specific Tag.
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public IList<SavedSearch> GetTaggedSearches(Tag tag = null)
		{
			// With no tag, this collects every non-deleted search that has any search-type tag
			// row; with a tag, only searches carrying that tag. The LEFT JOIN to filters can
			// repeat an ID once per filter row, but the list is only used for Contains, so repeats
			// have no effect.
			IList<int> savedSearchIds = Qex
				.ReturnsCollection<int>()
				.WithText(tag == null
					? @"
SELECT ss.[ID]
FROM [dbo].[InventoryGroupTags] AS igt
INNER JOIN [dbo].[SavedSearches] AS ss ON igt.[GroupID] = ss.[ID]
LEFT OUTER JOIN [dbo].[SavedSearchFilters] AS ssf ON ssf.[SavedSearchID] = ss.[ID]
WHERE (igt.[GroupType] = @groupType) AND (ss.[Status] <> @status)
ORDER BY igt.[ID], ss.[ID], ssf.[ID]
"
					: @"
SELECT ss.[ID]
FROM [dbo].[InventoryGroupTags] AS igt
INNER JOIN [dbo].[SavedSearches] AS ss ON igt.[GroupID] = ss.[ID]
LEFT OUTER JOIN [dbo].[SavedSearchFilters] AS ssf ON ssf.[SavedSearchID] = ss.[ID]
WHERE (igt.[GroupType] = @groupType) AND (igt.[TagID] = @tagId) AND (ss.[Status] <> @status)
ORDER BY igt.[ID], ss.[ID], ssf.[ID]
")
				.AddStringParameter("@groupType", InventoryGroupTagType.Search.ToString())
				.AddStringParameter("@status", SavedSearchState.Deleted.ToString())
				.If(tag != null, c => c.AddIntParameter("@tagId", tag.ID))
				.Execute();

			// Re-selects from GetAllSavedSearches so the returned objects have refreshed statuses
			// and HasTags set. The order follows that collection, not the SQL ORDER BY.
			return GetAllSavedSearches().Where(x => savedSearchIds.Contains(x.ID)).ToList();
		}

		/// <summary>
		/// Ensures the provided searches error if the indexer is disabled.
		/// </summary>
		/// <param name="savedSearches"></param>
		public void SetSearchesByIndexerStatus(IEnumerable<SavedSearch> savedSearches)
		{
			// Acts only when indexing is off. When indexing is on, this overload leaves the
			// searches alone, unlike the parameterless overload, which also restores rows.
			if (!EdaCase.Properties.IndexingEnabled)
			{
				foreach (var savedSearch in savedSearches)
				{
					savedSearch.Status = SavedSearchState.Error;
					savedSearch.Errors = IndexerDisabledMessage;

					// Each search is saved separately through UpdateOrAdd, which also resolves
					// filter labels, may throw on an invalid date range, and marks dependants out
					// of date.
					UpdateOrAdd(savedSearch);
				}
			}
		}

		/// <summary>
		/// Ensures all searches error if the indexer is disabled and search ready if it is enabled.
		/// </summary>
		public void SetSearchesByIndexerStatus()
		{
			var sql = string.Empty;

			if (!EdaCase.Properties.IndexingEnabled)
			{
				// Moves every row that is neither Deleted nor already Error to Error with the
				// disabled message. Rows already in Error keep their existing message, so a real
				// search error is not overwritten.
				sql = @"UPDATE [dbo].[SavedSearches] 
                        SET [Status] = @ErrorStatus, [Errors] = @ErrorMsg, [LastEdited] = @LastEdited
                        WHERE [Status] != @DeleteStatus AND [Status] != @ErrorStatus";

				using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
				{
					using (var comm = new SqlCommand(sql, conn))
					{
						comm.Parameters.AddWithValue("@ErrorStatus", SavedSearchState.Error.ToString());
						comm.Parameters.AddWithValue("@ErrorMsg", IndexerDisabledMessage);
						comm.Parameters.AddWithValue("@LastEdited", DateTime.UtcNow);
						comm.Parameters.AddWithValue("@DeleteStatus", SavedSearchState.Deleted.ToString());
						conn.Open();
						comm.ExecuteNonQuery();
					}
				}
			}
			else
			{
				// The reverse step: only rows in Error whose message is exactly
				// IndexerDisabledMessage go to OutOfDate, with the error text replaced. A row in
				// Error for a bad search term stays as it is. A row with "Indexing and search have
				// been disabled for this case." becomes OutOfDate and can run again.
				sql = @"UPDATE [dbo].[SavedSearches] 
                        SET [Status] = @OutOfDateStatus, [Errors] = @ClearError, [LastEdited] = @LastEdited
                        WHERE [Status] = @ErrorStatus AND [Errors] = @ErrorMsg";

				using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
				{
					using (var comm = new SqlCommand(sql, conn))
					{
						comm.Parameters.AddWithValue("@OutOfDateStatus", SavedSearchState.OutOfDate.ToString());
						comm.Parameters.AddWithValue("@ClearError", "");
						comm.Parameters.AddWithValue("@LastEdited", DateTime.UtcNow);
						comm.Parameters.AddWithValue("@ErrorStatus", SavedSearchState.Error.ToString());
						comm.Parameters.AddWithValue("@ErrorMsg", IndexerDisabledMessage);
						conn.Open();
						comm.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Sets all completed saved searches to out of date if the filters, search index, or search options have changed.  This is the exhaustive
		/// method of checking for what searches are out of date
		/// </summary>
		public void SetSearchesOutOfDate()
		{
			// Three change timestamps are collected: filter edits, index updates and search option
			// changes. Any of them that is later than a search's LastExecuted makes that search
			// stale.
			var filterLastMod = EdaCase.TimeStamps.GetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
			// A missing index timestamp falls back to DateTime.MinValue, so the parameter always
			// has a value.
			var indexLastChange = EdaCase.IndexModel.LastUpdated() ?? DateTime.MinValue;
			var optionsLastChanged = EdaCase.SearchOptions.OptionsLastChanged;

			// Only Completed rows change. For example, a search executed at 10:00 and a filter
			// edit at 10:05 give LastExecuted < FiltersLastMod, so the row becomes OutOfDate. Rows
			// with a NULL LastExecuted never match, because SQL comparisons with NULL are not
			// true.
			var sql = @"UPDATE [dbo].[SavedSearches] SET [Status] = @OutOfDateStatus, [LastEdited] = @LastEdited
            WHERE [Status] = @CompleteStatus
               AND
               (
                  [LastExecuted] < @FiltersLastMod OR
                  [LastExecuted] < @IndexLastChanged OR
                  [LastExecuted] < @OptionsLastChanged
               )";

			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
			{
				using (var comm = new SqlCommand(sql, conn))
				{
					comm.Parameters.AddWithValue("@OutOfDateStatus", SavedSearchState.OutOfDate.ToString());
					comm.Parameters.AddWithValue("@LastEdited", DateTime.UtcNow);
					comm.Parameters.AddWithValue("@CompleteStatus", SavedSearchState.Completed.ToString());
					comm.Parameters.AddWithValue("@FiltersLastMod", filterLastMod.ToSqlDateTime());
					comm.Parameters.AddWithValue("@IndexLastChanged", indexLastChange.ToSqlDateTime());
					comm.Parameters.AddWithValue("@OptionsLastChanged", optionsLastChanged.ToSqlDateTime());

					conn.Open();
					comm.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Finds every search that uses the tag as a filter. It then marks that search
		/// (setParentOutOfDate is true) and its dependants out of date. Passing one helper lets a
		/// caller reuse it across calls.
		/// </summary>
		public void SetSearchesOutOfDate(int tagId, SavedSearchDependancyHelper savedSearchDependancyHelper = null)
		{
			var searchesWithFilters = EdaCase.SavedSearchModel.GetSavedSearchesForTagFilter(tagId);
			foreach (var searchesWithFilter in searchesWithFilters)
			{
				SetSearchesOutOfDate(searchesWithFilter, savedSearchDependancyHelper, true);
			}
		}

		/// <summary>
		/// Marks the searches that depend on savedSearch, and optionally savedSearch itself, as
		/// OutOfDate. Only rows that are currently Completed change.
		/// </summary>
		public void SetSearchesOutOfDate(SavedSearch savedSearch, SavedSearchDependancyHelper savedSearchDependancyHelper = null, bool setParentOutOfDate = false)
		{
			if (savedSearchDependancyHelper == null)
			{
				savedSearchDependancyHelper = new SavedSearchDependancyHelper(EdaCase, false);
			}

			// Dependants are taken from the helper and kept only if Completed. The UPDATE repeats
			// the Completed check against the stored row.
			var parentAndChildSearches = savedSearchDependancyHelper
				.GetDependantSavedSearches(savedSearch)
				.Where(x => x.Status == SavedSearchState.Completed)
				.ToList();

			// The search itself is added without a status check. The SQL WHERE on Status still
			// leaves it unchanged unless its stored status is Completed.
			if (setParentOutOfDate)
				parentAndChildSearches.Add(savedSearch);

			// Returns early, with no connection opened, when there is nothing to update.
			if (!parentAndChildSearches.Any())
				return;

			int index = 0;

			// {0} is replaced with a comma-joined list of integer IDs for each chunk, while the
			// status and time values stay as parameters.
			var sql = @"UPDATE [dbo].[SavedSearches] SET [Status] = @OutOfDateStatus, [LastEdited] = @LastEdited
                                                     WHERE [Status] = @CompleteStatus
                                                     AND [ID] IN ({0})";

			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
			{
				conn.Open();

				IEnumerable<int> ids;

				// Works through the IDs in chunks of 1000, one UPDATE per chunk on a single open
				// connection. For example, 2500 IDs give chunks of 1000, 1000 and 500, and the
				// next Skip(2500) is empty, which ends the loop.
				while (
				(ids = parentAndChildSearches
				.Select(x => x.ID)
				.Skip(index)
				.Take(1000)
				).Any())
				{
					// ids is a lazy query, so Count re-runs Skip/Take over the list. The index
					// advances by the chunk size actually taken.
					index += ids.Count();

					using (var comm = new SqlCommand(string.Format(sql, string.Join(",", ids)), conn))
					{
						comm.Parameters.AddWithValue("@OutOfDateStatus", SavedSearchState.OutOfDate.ToString());
						comm.Parameters.AddWithValue("@LastEdited", DateTime.UtcNow);
						comm.Parameters.AddWithValue("@CompleteStatus", SavedSearchState.Completed.ToString());

						comm.ExecuteNonQuery();
					}
				}
			}
		}

		public int GetUniqueHitCount() => EdaCase.SavedSearchModel.GetUniqueHitCount();

		/// <summary>
		/// returns a checksum that represents the current state of the Saved Searches and Search Groups in this case
		/// </summary>
		/// <returns></returns>
		public double GetSavedSearchesChecksum()
		{
			// A cheap change marker for the SavedSearches and SearchGroup tables. Adding, deleting
			// or editing rows shifts COUNT, MAX(ID) or MAX(LastEdited), and so the sum.
			var checksum = 0.0;
			var otherChecksum = 0.0;

			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
			{
				conn.Open();

				// CAST of a datetime to FLOAT in SQL Server gives days since 1900-01-01 plus a day
				// fraction. For example, 3 rows, max ID 7 and a last edit at noon on some day D
				// give 10 + D + 0.5.
				using (var cmd = new SqlCommand("SELECT COUNT(0) + MAX(ID) + CAST(MAX(LastEdited) AS FLOAT) FROM SavedSearches", conn))
				{
					// For an empty table the whole expression is NULL. Its string form does not
					// parse, so TryParse leaves checksum at 0.
					Double.TryParse(cmd.ExecuteScalar().ToString(), out checksum);
				}

				// COALESCE protects only the date term. In an empty SearchGroup, COUNT is 0 but
				// MAX(ID) is NULL, so the sum is NULL and otherChecksum stays 0.
				using (var cmd = new SqlCommand("SELECT COUNT(0) + MAX(ID) + CAST(coalesce(MAX(LastEdited),0) AS FLOAT) FROM SearchGroup", conn))
				{
					Double.TryParse(cmd.ExecuteScalar().ToString(), out otherChecksum);
				}
			}

			return checksum + otherChecksum;
		}

		/// <summary>
		/// Updates the SavedSearches table to reflect the passed in savedSearches that need to be executed. Then queues a background job
		/// to start execute the searches.
		/// </summary>
		/// <param name="searchIds"></param>
		/// <param name="queueSearchJob"></param>
		public void MarkSearchesForExecute(IEnumerable<int> searchIds, bool queueSearchJob = true)
		{
			// Resolves the IDs to current search objects. IDs that do not match a loaded search
			// are dropped before delegating.
			MarkSearchesForExecute(GetAllSavedSearches().Where(x => searchIds.Contains(x.ID)), true);
		}

		/// <summary>
		/// Updates the SavedSearches table to reflect the passed in savedSearches that need to be executed. Then queues a background job
		/// to start execute the searches.
		/// </summary>
		/// <param name="savedSearch"></param>
		/// <param name="queueSearchJob"></param>
		public void MarkSearchForExecute(SavedSearch savedSearch, bool queueSearchJob = true)
		{
			// Wraps the single search and delegates to the collection overload.
			MarkSearchesForExecute(new[] { savedSearch }, true);
		}

		/// <summary>
		/// Updates the SavedSearches table to reflect the passed in savedSearches that need to be executed. Then queues a background job
		/// to start execute the searches.
		/// </summary>
		/// <param name="searchesToExecute"></param>
		public void MarkSearchesForExecute(IEnumerable<SavedSearch> searchesToExecute, bool queueSearchJob = true)
		{
			// When indexing is off, all rows are synced to Error through the bulk overload and
			// nothing is marked or queued.
			if (!EdaCase.Properties.IndexingEnabled)
			{
				SetSearchesByIndexerStatus();
				return;
			}

			// The refresh comes first, so Completed searches that have gone stale turn OutOfDate
			// and pass the eligibility check below.
			SetSearchesOutOfDate();

			// Eligibility uses the stored status of the matching row, not the caller's object.
			// Only Error, Canceled and OutOfDate qualify. For example, IDs stored as Completed,
			// OutOfDate and Error give two searches to mark. Ready, Executing and Deleted searches
			// are skipped.
			var savedSearchesToMark = searchesToExecute
			.Join(GetAllSavedSearches(), x => x.ID, y => y.ID, (x, y) => new { x, y })
			.Where(a => (a.y.Status == SavedSearchState.Error || a.y.Status == SavedSearchState.Canceled || a.y.Status == SavedSearchState.OutOfDate))
			.Select(a => a.x)
			.ToList();

			// Marking Ready also resets the stored counts and sizes to zero.
			MarkSearches(savedSearchesToMark, SavedSearchState.Ready);

			// savedSearchesToMark is materialized before marking, so Count reflects the searches
			// that were marked Ready.
			if (queueSearchJob && savedSearchesToMark.Count() > 0)
			{
				// A search workflow and a Search job are created only when at least one search
				// became Ready, so a call that marks nothing queues no work.
				WorkflowManager wfm = new WorkflowManager(EdaCase);
				var wfRecord = wfm.CreateWorkflow(DefinedWorkflowType.SearchWorkflow, "EDA search", 0);

				EdaCase.JobsModel.AddJob(Activities.Search, 0, "", 0);

				wfm.QueueWorkflow(wfRecord);
			}
		}

		/// <summary>
		/// Updates the SavedSearches table to reflect the passed in savedSearches that need to be deleted.
		/// </summary>
		/// <param name="searchIds"></param>
		public void MarkSearchesForDelete(IEnumerable<int> searchIds)
		{
			// Unknown IDs are dropped. The lazy Where runs again each time the overload enumerates
			// its argument.
			MarkSearchesForDelete(GetAllSavedSearches().Where(x => searchIds.Contains(x.ID)));
		}

		/// <summary>
		/// Updates the SavedSearches table to reflect the passed in savedSearches that need to be deleted.
		/// </summary>
		/// <param name="searchesToDelete"></param>
		public void MarkSearchesForDelete(IEnumerable<SavedSearch> searchesToDelete)
		{
			// The rows are marked Deleted and their counts are zeroed first. One audit per search
			// is then queued and written in a single SaveAll. Finally the dependants of each
			// deleted search are marked OutOfDate, because their filter input has gone.
			MarkSearches(searchesToDelete, SavedSearchState.Deleted);
			foreach (var searchToDelete in searchesToDelete)
			{
				EdaCase.AuditModel.QueueAudit(AuditAction.DeleteSavedSearch, typeof(SavedSearch).ToString(), searchToDelete.ID, "", searchToDelete.SearchTerm);
			}
			EdaCase.AuditModel.SaveAll();
			foreach (var s in searchesToDelete)
			{
				SetSearchesOutOfDate(s, null, false);
			}
		}

		/// <summary>
		/// This method does the heavy lifting of the bulk update of SavedSearches
		/// </summary>
		/// <param name="searchesToMark">Searches to modify</param>
		/// <param name="savedSearchState">State to update saved searches status to</param>
		private void MarkSearches(IEnumerable<SavedSearch> searchesToMark, SavedSearchState savedSearchState)
		{
			// Bulk status change with the counts and sizes reset. The connection object is created
			// before the ID check, but it is opened only when there is at least one ID.
			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
			{
				int[] ids = searchesToMark.Select(x => x.ID).ToArray();

				if (ids.Length == 0) return;

				conn.Open();
				using (var query = conn.CreateCommand())
				{
					// IDs are inlined as a comma list of integers in one statement. Status and
					// LastEdited are parameters.
					query.CommandText = $@"UPDATE SavedSearches SET STATUS=@Status, LastEdited=@LastEdited, ResultCount=0, UniqueResultCount=0, UniqueFamilyResultCount=0, Size=0, FamilySize=0 WHERE ID IN ({string.Join(",", ids)})";
					query.Parameters.AddWithValue("@Status", savedSearchState.ToString());
					query.Parameters.AddWithValue("@LastEdited", DateTime.UtcNow);
					query.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Exports all SavedSearches to a file based on case
		/// </summary>
		/// <returns></returns>
		public TempFileStream ExportSearchesToFile()
		{
			// Passing null means "export every saved search".
			return ExportSearchesToFile(null);
		}

		/// <summary>
		/// Export all SavedSearches provided to a file based on case
		/// </summary>
		/// <param name="searchesToExport"></param>
		/// <returns></returns>
		public TempFileStream ExportSearchesToFile(IEnumerable<SavedSearch> searchesToExport)
		{
			// Writes one search term per line to a temporary stream rewound to the start. The
			// caller owns the returned stream.
			IEnumerable<SavedSearch> searchesToExportActual = null;

			var ms = new TempFileStream();
			// The writer is flushed but never disposed, because disposing a StreamWriter also
			// closes the stream it wraps, and the stream is returned open.
			var outputFile = new StreamWriter(ms);

			if (searchesToExport != null)
			{
				searchesToExportActual = searchesToExport;
			}
			else
			{
				// Loads through the case's SavedSearches instance, which runs the status refresh
				// in GetAllSavedSearches.
				searchesToExportActual = EdaCase.SavedSearches.GetAllSavedSearches();
			}

			// Searches judged equal by SearchTermEqualityComparer are written once. Distinct keeps
			// the first one met.
			searchesToExportActual = searchesToExportActual.Distinct(new SearchTermEqualityComparer());

			foreach (var ss in searchesToExportActual)
			{
				// Collapses CRLF, lone CR and lone LF into spaces, so a multi-line term such as
				// "a\r\nb" is written as "a b" and stays on one line.
				string lineToWrite = Regex.Replace(ss.SearchTerm, @"\r\n?|\n", " ");
				outputFile.WriteLine(lineToWrite);
			}

			outputFile.Flush();
			// Rewinds so the caller reads from the start.
			ms.Position = 0;

			return ms;
		}

		/// <summary>
		/// Gets the item IDs of the items unique to this item (not found in other saved
		/// searches)
		/// </summary>
		/// <param name="savedSearch"></param>
		/// <param name="searchUniverse">Search IDs to limit result to</param>
		/// <returns>IDs of inventory item unique to the provided saved search.</returns>
		public int[] GetUniqueItems(SavedSearch savedSearch, int[] searchUniverse = null)
		{
			// The inner query counts, for each item, how many non-deleted searches contain it. An
			// item counts as unique when that count is 1 and the search is this one. For example,
			// item 5 in searches 1 and 2 has count 2 and is not unique to either.
			System.Collections.Generic.ICollection<int> uniqueItems;

			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				uniqueItems = Qex
					.ReturnsCollection<int>()
					.WithText(@"SELECT [t0].[InventoryItemID] FROM [dbo].[SavedSearchResults] AS [t0]
                             INNER JOIN (
                                     SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                     FROM [dbo].[SavedSearches] AS [t1]
                                     INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                     WHERE ([t1].[Status] <> 'Deleted')
                                     GROUP BY [t2].[InventoryItemID]
                             ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                             INNER JOIN [dbo].[SavedSearches] AS [t4] ON [t0].[SavedSearchID] = [t4].[ID]
                             WHERE ([t0].[SavedSearchID] = @savedSearchId) AND ([t3].[value] = 1)
                             ORDER BY 1")
					.AddIntParameter("@savedSearchId", savedSearch.ID)
					.Execute();
			}
			else
			{
				// With a universe, the per-item count only covers searches whose IDs are in the
				// list. An item shared only with a search outside the universe then counts as
				// unique. The IDs are integers inlined as a comma list.
				var searchUniverseString = string.Join(",", searchUniverse);

				string query = @"SELECT [t0].[InventoryItemID] FROM [dbo].[SavedSearchResults] AS [t0] 
                             INNER JOIN (
                                     SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                     FROM [dbo].[SavedSearches] AS [t1]
                                     INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                     WHERE ([t1].[ID] IN (" + searchUniverseString + @")) AND ([t1].[Status] <> 'Deleted')
                                     GROUP BY [t2].[InventoryItemID]
                             ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                             INNER JOIN [dbo].[SavedSearches] AS [t4] ON [t0].[SavedSearchID] = [t4].[ID]
                             WHERE ([t0].[SavedSearchID] = @savedSearchId) AND ([t3].[value] = 1)
                             ORDER BY 1";

				uniqueItems = Qex.ReturnsCollection<int>()
					.WithText(query)
					.AddIntParameter("@savedSearchId", savedSearch.ID)
					.Execute();
			}

			return uniqueItems.ToArray();
		}

		public SearchStat GetSearchGrandTotals(ICollection<int> searchIds = null, int timeout = -1)
		{
			string searchFilter = string.Empty;
			// A null or empty ID list means every non-deleted search. Otherwise an IN clause
			// limits ActiveSearchResults to those IDs.
			if (searchIds != null && searchIds.Count > 0)
			{
				searchFilter = " AND SavedSearches.ID IN (" + string.Join(",", searchIds) + ")";
			}

			// ActiveSearchResults holds the (search, item) rows. SearchFamilyPids holds the family
			// parents of all hit items, and SearchFamilyCounts sums their FamilyCount and
			// FamilySize. SearchAttachmentCounts splits distinct hit items into parents (Id =
			// FamilyPid) and attachments. UniqueSearchHits keeps items that appear in fewer than
			// two result rows. Each CTE yields one row, so the final cross join gives one row. For
			// example, A = {1,2} and B = {2,3}, where 2 is an attachment of 1, give Count 3,
			// ParentCount 2, AttachmentCount 1 and UniqueCount 2.
			var query = $@"
WITH ActiveSearchResults AS (
	SELECT 
		SavedSearchResults.SavedSearchID,
		SavedSearchResults.InventoryItemID
	FROM SavedSearches 
	JOIN SavedSearchResults ON SavedSearches.ID = SavedSearchResults.SavedSearchID
	WHERE SavedSearches.Status <> 'Deleted' {searchFilter}
),
SearchFamilyPids AS (
	SELECT DISTINCT FamilyPid 
	FROM InventoryItems
	JOIN ActiveSearchResults 
		ON InventoryItems.id = ActiveSearchResults.InventoryItemID
), 
SearchFamilyCounts AS (
	SELECT
		SUM(FamilyCount) AS FamilyCount,
		SUM(FamilySize) AS FamilySizeBytes
	FROM SearchFamilyPids
	LEFT JOIN InventoryItems
		ON InventoryItems.id = SearchFamilyPids.FamilyPid
), 
SearchAttachmentCounts AS (
	SELECT 
		SUM(IIF(InventoryItems.Id = InventoryItems.FamilyPid, 1, 0)) AS ParentHits,
		SUM(IIF(InventoryItems.Id <> InventoryItems.FamilyPid, 1, 0)) AS AttachmentHits,
		SUM(InventoryItems.Size) as SizeBytes
	FROM InventoryItems
	JOIN (
		SELECT DISTINCT InventoryItemID FROM ActiveSearchResults
	) As UniqueSearchResults
		ON InventoryItems.Id = UniqueSearchResults.InventoryItemID
),
UniqueSearchHits AS (
	SELECT 
		COUNT(ActiveSearchResults.InventoryItemID) AS UniqueHits,
		SUM(InventoryItems.Size) as UniqueSizeBytes
	FROM ActiveSearchResults
	JOIN (
		SELECT InventoryItemID
		FROM ActiveSearchResults
		GROUP BY InventoryItemID
		HAVING COUNT(InventoryItemID) < 2
	) AS UniqueInventoryItems
		ON ActiveSearchResults.InventoryItemID = UniqueInventoryItems.InventoryItemID
	JOIN InventoryItems 
		ON UniqueInventoryItems.InventoryItemID = InventoryItems.Id
)
,
SearchTotals AS (
	SELECT 
		COALESCE(UniqueSearchHits.UniqueHits, 0) AS UniqueCount,
		COALESCE(UniqueSearchHits.UniqueSizeBytes, 0) AS UniqueSize,
		COALESCE(SearchAttachmentCounts.ParentHits, 0) AS ParentCount,
		COALESCE(SearchAttachmentCounts.AttachmentHits, 0) AS AttachmentCount,
		COALESCE(ParentHits + AttachmentHits, 0) AS [Count],
		COALESCE(SearchAttachmentCounts.SizeBytes, 0) AS Size,
		COALESCE(SearchFamilyCounts.FamilyCount, 0) AS FamilyCount,
		COALESCE(SearchFamilyCounts.FamilySizeBytes, 0) AS FamilySize
	FROM SearchFamilyCounts, UniqueSearchHits, SearchAttachmentCounts 
)

SELECT UniqueCount, UniqueSize, ParentCount, AttachmentCount, [Count], Size, FamilyCount, FamilySize
FROM SearchTotals
";

			// The mapper reads the single totals row. The timeout is applied only when the caller
			// passed something other than -1.
			return Qex
				.ReturnsScalar(r => new SearchStat
				{
					UniqueCount = r.GetInt32("UniqueCount"),
					UniqueSize = r.GetInt64("UniqueSize"),
					ParentCount = r.GetInt32("ParentCount"),
					AttachmentCount = r.GetInt32("AttachmentCount"),
					Count = r.GetInt32("Count"),
					Size = r.GetInt64("Size"),
					FamilyCount = r.GetInt32("FamilyCount"),
					FamilySize = r.GetInt64("FamilySize"),
				})
				.WithText(query)
				.If(timeout != -1, q => q.WithTimeout(timeout))
				.Execute();
		}

		/// <summary>
		/// Same uniqueness rule as GetUniqueItems, but the database returns only the count.
		/// Counting follows the universe when one is given.
		/// </summary>
		public int GetUniqueItemsCount(SavedSearch savedSearch, int[] searchUniverse = null, int timeout = -1)
		{
			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				return Qex
					.ReturnsScalar<int>()
					.WithText(@"SELECT COUNT(*) AS [value] FROM [dbo].[SavedSearchResults] AS [t0]
                              INNER JOIN (
                                      SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                      FROM [dbo].[SavedSearches] AS [t1]
                                      INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                      WHERE ([t1].[Status] <> 'Deleted')
                                      GROUP BY [t2].[InventoryItemID]
                              ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                              INNER JOIN [dbo].[SavedSearches] AS [t4] ON [t0].[SavedSearchID] = [t4].[ID]
                              WHERE ([t0].[SavedSearchID] = @savedSearchId) AND ([t3].[value] = 1)")
					.AddIntParameter("@savedSearchId", savedSearch.ID)
					.If(timeout != -1, q => q.WithTimeout(timeout))
					.Execute();
			}

			// The universe IDs are inlined as integers, so the per-item count only covers those
			// searches.
			var searchUniverseString = string.Join(",", searchUniverse);

			var query = @"SELECT COUNT(*) AS [value] FROM [dbo].[SavedSearchResults] AS [t0]
                             INNER JOIN (
                                     SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                     FROM [dbo].[SavedSearches] AS [t1]
                                     INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                     WHERE ([t1].[ID] IN (" + searchUniverseString + @")) AND ([t1].[Status] <> 'Deleted')
                                     GROUP BY [t2].[InventoryItemID]
                             ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                             INNER JOIN [dbo].[SavedSearches] AS [t4] ON [t0].[SavedSearchID] = [t4].[ID]
                             WHERE ([t0].[SavedSearchID] = @savedSearchId) AND ([t3].[value] = 1)";

			return Qex
				.ReturnsScalar<int>()
				.WithText(query)
				.AddIntParameter("@savedSearchId", savedSearch.ID)
				.If(timeout != -1, q => q.WithTimeout(timeout))
				.Execute();
		}

		/// <summary>
		/// Gives the combined size of the contents being ran through the search.
		/// </summary>
		/// <returns>Size in bytes</returns>
		public long GetUniqueItemsSize(SavedSearch savedSearch, int[] searchUniverse = null, int timeout = -1)
		{
			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				string query = @"SELECT SUM([t6].[value]) AS [value]
                            FROM (
                                SELECT [t5].[Size] AS [value], [t0].[SavedSearchID], [t3].[value] AS [value2]
                                FROM [dbo].[SavedSearchResults] AS [t0]
                                INNER JOIN (
                                    SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                    FROM [dbo].[SavedSearches] AS [t1]
                                    INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                    WHERE ([t1].[Status] <> 'Deleted')
                                    GROUP BY [t2].[InventoryItemID]
                                    ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                INNER JOIN [dbo].[SavedSearches] AS [t4] ON [t0].[SavedSearchID] = [t4].[ID]
                                INNER JOIN [dbo].[InventoryItems] AS [t5] ON [t5].[Id] = [t0].[InventoryItemID]
                                ) AS [t6]
                            WHERE ([t6].[SavedSearchID] = @savedSearchId) AND ([t6].[value2] = 1)";

				// The scalar is read as long? so a NULL sum can be told apart and mapped to 0.
				return Qex
					.ReturnsScalar<long?>()
					.WithText(query)
					.AddIntParameter("@savedSearchId", savedSearch.ID)
					.If(timeout != -1, q => q.WithTimeout(timeout))
					.Execute() ?? 0;
			}

			var searchUniverseString = string.Join(",", searchUniverse);

			var query2 = @"SELECT SUM([t6].[value]) AS [value]
                            FROM (
                                SELECT [t5].[Size] AS [value], [t0].[SavedSearchID], [t3].[value] AS [value2]
                                FROM [dbo].[SavedSearchResults] AS [t0]
                                INNER JOIN (
                                    SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                    FROM [dbo].[SavedSearches] AS [t1]
                                    INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                    WHERE ([t1].[ID] IN (" + searchUniverseString + @")) AND ([t1].[Status] <> 'Deleted')
                                    GROUP BY [t2].[InventoryItemID]
                                    ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                INNER JOIN [dbo].[SavedSearches] AS [t4] ON [t0].[SavedSearchID] = [t4].[ID]
                                INNER JOIN [dbo].[InventoryItems] AS [t5] ON [t5].[Id] = [t0].[InventoryItemID]
                                ) AS [t6]
                            WHERE ([t6].[SavedSearchID] = @savedSearchId) AND ([t6].[value2] = 1)";

			return Qex
				.ReturnsScalar<long?>()
				.WithText(query2)
				.AddIntParameter("@savedSearchId", savedSearch.ID)
				.If(timeout != -1, q => q.WithTimeout(timeout))
				.Execute() ?? 0;
		}

		/// <summary>
		/// Key is how many searches an item appears in, always at least 2, and the value is how
		/// many items have that count. For example, items 7 and 8 in two searches each and item 9
		/// in three give {2: 2, 3: 1}.
		/// </summary>
		public Dictionary<int, int> GetNonUniqueDocumentCounts(int[] searchUniverse = null)
		{
			/* The SearchHitCount tells the number of times the item was in a search result. 
             * The key and count refers to that number of search results in common. Ex: (2, 3) would mean three search
             * results have 2 documents in common with another search.
            */
			SearchHitCountRecord ParseSearchHitCountRecord(DbDataReader r) => new SearchHitCountRecord
			{
				Key = r.GetInt32("Key"),
				Count = r.GetInt32("Count")
			};

			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				return Qex.ReturnsCollection<SearchHitCountRecord>(ParseSearchHitCountRecord)
					.WithText(@"SELECT [t5].[value2] AS [Key], [t5].[value] AS [Count]
                            FROM (
                                SELECT COUNT(*) AS [value], [t4].[value] AS [value2]
                                FROM (
                                    SELECT COUNT(*) AS [value]
                                    FROM [dbo].[SavedSearchResults] AS [t0]
                                    INNER JOIN (
                                        SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                        FROM [dbo].[SavedSearches] AS [t1]
                                        INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                        WHERE [t1].[Status] <> 'Deleted'
                                        GROUP BY [t2].[InventoryItemID]
                                        ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                    WHERE ([t3].[value] > 1)
                                    GROUP BY [t0].[InventoryItemID]
                                    ) AS [t4]
                                GROUP BY [t4].[value]
                                ) AS [t5]
                            WHERE [t5].[value2] > 1")
					.Execute()
					.ToDictionary(r => r.Key, r => r.Count);
			}

			// With a universe, t3 still counts over all non-deleted searches, but the grouped
			// count t4 only covers result rows from universe searches. An item found in one
			// universe search and one outside passes t3 > 1 and is then dropped by value2 > 1.
			var searchUniverseString = string.Join(",", searchUniverse);

			var query = @"SELECT [t5].[value2] AS [Key], [t5].[value] AS [Count]
                            FROM (
                                SELECT COUNT(*) AS [value], [t4].[value] AS [value2]
                                FROM (
                                    SELECT COUNT(*) AS [value]
                                    FROM [dbo].[SavedSearchResults] AS [t0]
                                    INNER JOIN (
                                        SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                        FROM [dbo].[SavedSearches] AS [t1]
                                        INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                        WHERE [t1].[Status] <> 'Deleted'
                                        GROUP BY [t2].[InventoryItemID]
                                        ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                    WHERE ([t0].[SavedSearchID] IN (" + searchUniverseString + @")) AND ([t3].[value] > 1)
                                    GROUP BY [t0].[InventoryItemID]
                                    ) AS [t4]
                                GROUP BY [t4].[value]
                                ) AS [t5]
                            WHERE [t5].[value2] > 1";

			return Qex.ReturnsCollection<SearchHitCountRecord>(ParseSearchHitCountRecord)
				.WithText(query)
				.Execute()
				.ToDictionary(r => r.Key, r => r.Count);
		}

		/// <summary>
		/// Finds items that appear in exactly searchHitCount searches. It then takes the family
		/// parent rows of those items' families, each parent once thanks to DISTINCT, and sums
		/// their Size. No match gives NULL, which GetValueOrDefault turns into 0. The query may run
		/// for up to 15 minutes.
		/// </summary>
		public long GetNonUniqueDocumentFamilySize(int searchHitCount, int[] searchUniverse = null)
		{
			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				return Qex.ReturnsScalar<long?>()
					.WithText(@"SELECT SUM([t8].[value]) AS [value]
                            FROM (
                                SELECT [t7].[Size] AS [value]
                                FROM (
                                    SELECT DISTINCT [t0].[Id], [t0].[Size]
                                    FROM [dbo].[InventoryItems] AS [t0]
                                    INNER JOIN ([dbo].[InventoryItems] AS [t1]
                                        INNER JOIN (
                                            SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                            FROM [dbo].[SavedSearchResults] AS [t2]
                                            INNER JOIN (
                                                SELECT COUNT(*) AS [value], [t4].[InventoryItemID]
                                                FROM [dbo].[SavedSearches] AS [t3]
                                                INNER JOIN [dbo].[SavedSearchResults] AS [t4] ON [t3].[ID] = [t4].[SavedSearchID]
                                                WHERE [t3].[Status] <> 'Deleted'
                                                GROUP BY [t4].[InventoryItemID]
                                                ) AS [t5] ON [t2].[InventoryItemID] = [t5].[InventoryItemID]
                                            WHERE ([t5].[value] > 1)
                                            GROUP BY [t2].[InventoryItemID]
                                            ) AS [t6] ON [t1].[Id] = [t6].[InventoryItemID]) ON [t0].[FamilyPid] = [t1].[FamilyPid]
                                    WHERE ([t0].[Id] = [t0].[FamilyPid]) AND ([t6].[value] = @searchHitCount)
                                    ) AS [t7]
                                ) AS [t8]")
					.AddIntParameter("@searchHitCount", searchHitCount)
					.WithTimeout((int)TimeSpan.FromMinutes(15).TotalSeconds)
					.Execute().GetValueOrDefault();
			}

			// The universe limits the result rows that are counted. The threshold t5 > 1 still
			// counts across every non-deleted search.
			var searchUniverseString = string.Join(",", searchUniverse);

			var query = @"SELECT SUM([t8].[value]) AS [value]
                            FROM (
                                SELECT [t7].[Size] AS [value]
                                FROM (
                                    SELECT DISTINCT [t0].[Id], [t0].[Size]
                                    FROM [dbo].[InventoryItems] AS [t0]
                                    INNER JOIN ([dbo].[InventoryItems] AS [t1]
                                        INNER JOIN (
                                            SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                            FROM [dbo].[SavedSearchResults] AS [t2]
                                            INNER JOIN (
                                                SELECT COUNT(*) AS [value], [t4].[InventoryItemID]
                                                FROM [dbo].[SavedSearches] AS [t3]
                                                INNER JOIN [dbo].[SavedSearchResults] AS [t4] ON [t3].[ID] = [t4].[SavedSearchID]
                                                WHERE [t3].[Status] <> 'Deleted'
                                                GROUP BY [t4].[InventoryItemID]
                                                ) AS [t5] ON [t2].[InventoryItemID] = [t5].[InventoryItemID]
                                            WHERE ([t2].[SavedSearchID] IN (" + searchUniverseString + @")) AND ([t5].[value] > 1)
                                            GROUP BY [t2].[InventoryItemID]
                                            ) AS [t6] ON [t1].[Id] = [t6].[InventoryItemID]) ON [t0].[FamilyPid] = [t1].[FamilyPid]
                                    WHERE ([t0].[Id] = [t0].[FamilyPid]) AND ([t6].[value] = @searchHitCount)
                                    ) AS [t7]
                                ) AS [t8]";

			return Qex.ReturnsScalar<long?>()
				.WithText(query)
				.AddIntParameter("@searchHitCount", searchHitCount)
				.WithTimeout((int)TimeSpan.FromMinutes(15).TotalSeconds)
				.Execute().GetValueOrDefault();
		}

		/// <summary>
		/// Returns the item IDs, in ascending order, that appear in exactly searchHitCount
		/// searches, with the same counting rules as GetNonUniqueDocumentCounts.
		/// </summary>
		public int[] GetNonUniqueDocumentItems(int searchHitCount, int[] searchUniverse = null)
		{
			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				return Qex.ReturnsCollection<int>()
					.WithText(@"SELECT [t4].[InventoryItemID]
                            FROM (
                                SELECT COUNT(*) AS [value], [t0].[InventoryItemID]
                                FROM [dbo].[SavedSearchResults] AS [t0]
                                INNER JOIN (
                                    SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                    FROM [dbo].[SavedSearches] AS [t1]
                                    INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                    WHERE [t1].[Status] <> 'Deleted'
                                    GROUP BY [t2].[InventoryItemID]
                                    ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                WHERE ([t3].[value] > 1)
                                GROUP BY [t0].[InventoryItemID]
                                ) AS [t4]
                            WHERE [t4].[value] = @searchHitCount
                            ORDER BY 1")
					.AddIntParameter("@searchHitCount", searchHitCount)
					.Execute()
					.ToArray();
			}

			// The universe IDs are inlined as integers and limit which result rows are counted per
			// item.
			var searchUniverseString = string.Join(",", searchUniverse);

			var query = @"SELECT [t4].[InventoryItemID]
                            FROM (
                                SELECT COUNT(*) AS [value], [t0].[InventoryItemID]
                                FROM [dbo].[SavedSearchResults] AS [t0]
                                INNER JOIN (
                                    SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                    FROM [dbo].[SavedSearches] AS [t1]
                                    INNER JOIN [dbo].[SavedSearchResults] AS [t2] ON [t1].[ID] = [t2].[SavedSearchID]
                                    WHERE [t1].[Status] <> 'Deleted'
                                    GROUP BY [t2].[InventoryItemID]
                                    ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                WHERE ([t0].[SavedSearchID] IN (" + searchUniverseString + @")) AND ([t3].[value] > 1)
                                GROUP BY [t0].[InventoryItemID]
                                ) AS [t4]
                            WHERE [t4].[value] = @searchHitCount
                            ORDER BY 1";

			return Qex.ReturnsCollection<int>()
				.WithText(query)
				.AddIntParameter("@searchHitCount", searchHitCount)
				.Execute()
				.ToArray();
		}

		/// <summary>
		/// Runs one batch script. It picks non-deleted searches with results, copies their results
		/// to a temp table, counts the items found in only one search of that set, then computes
		/// family stats from families hit by only one search. Every search gets a row, defaulting
		/// to count 0 and stats "0|0", ordered by unique count, highest first.
		/// </summary>
		public List<SearchAnalysisRecord> GetSearchAnalysisRecords(int[] searchUniverse = null)
		{
			// uniqueFamilyStats is a "count|size" string built in SQL from summed FamilyCount and
			// parent Size, for example "4|2048".
			SearchAnalysisRecord ParseSearchAnalysisRecord(DbDataReader r) => new SearchAnalysisRecord
			{
				SearchId = r.GetInt32("searchId"),
				UniqueCount = r.GetInt32("uniqueCount"),
				UniqueFamilyStats = r.GetString("uniqueFamilyStats")
			};

			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				// Uniqueness here only covers searches with resultCount > 0. Family stats are
				// filled only for searches with at least one unique item. Temp tables are dropped
				// at the end of the batch and are checked and dropped at the start in case a
				// leftover exists.
				return Qex.ReturnsCollection<SearchAnalysisRecord>(ParseSearchAnalysisRecord)
					.WithText(@"declare @searchUniverse table(universeSearchId int PRIMARY KEY)
                                        insert into @searchUniverse (universeSearchId)
                                        select  ID from [dbo].[SavedSearches] 
		                                        where [Status] <> 'Deleted'
		                                        and resultCount > 0
		                                        
				
						IF OBJECT_ID('tempdb..#SavedSearchResults') IS NOT NULL DROP TABLE #SavedSearchResults
						create table #SavedSearchResults([SavedSearchID] [int] NOT NULL,	[InventoryItemID] [int] NOT NULL, PRIMARY KEY (SavedSearchID, InventoryItemID))
						insert into #SavedSearchResults
						select SavedSearchID, InventoryItemID from SavedSearchResults as SSR
						join @searchUniverse
						on SSR.SavedSearchID = universeSearchId
						
                                        declare @results table(mySearchId int PRIMARY KEY, myUniqueCount int default 0, myUniqueFamilyStats varchar(100) default('0|0'))
  
                                        insert into @results (mySearchId) 
                                         select SU.universeSearchId from @searchUniverse  as SU 
 
					IF OBJECT_ID('tempdb..#uniqueResults') IS NOT NULL DROP TABLE #uniqueResults
						create table #uniqueResults (uniqueSearchId int primary key, uniqueCount int default 0)
						
                                        insert into #uniqueResults   
                                        SELECT [t6].[SavedSearchID], count(*)as uniqueCount
                                        FROM (
                                            SELECT [t5].[Size] AS [value], [t0].[SavedSearchID] 
                                            FROM #SavedSearchResults AS [t0] 
                                            INNER JOIN (
                                                SELECT [t2].[InventoryItemID]
                                                FROM #SavedSearchResults AS [t2]
                                                GROUP BY [t2].[InventoryItemID]
                                                HAVING count(*) = 1
                                                ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                            INNER JOIN [dbo].[InventoryItems] AS [t5] ON [t5].[Id] = [t0].[InventoryItemID]
                                            ) AS [t6]
                                        Group by [t6].[SavedSearchID]
 
                                        update @results
                                        set myUniqueCount = uniqueCount
                                        from #uniqueResults 
                                        where mySearchId = uniqueSearchId

						drop table #uniqueResults
						
					
						IF OBJECT_ID('tempdb..#OneDistinctSearchFamilyPid') IS NOT NULL DROP TABLE #OneDistinctSearchFamilyPid
						create table #OneDistinctSearchFamilyPid (fpid int primary key)

						insert into #OneDistinctSearchFamilyPid
						select DSF.FamilyPid from
							(select distinct SSR.SavedSearchID, II.FamilyPid from #SavedSearchResults as SSR
							join InventoryItems as II
							on SSR.InventoryitemID = II.Id
							GROUP BY II.FamilyPid, SSR.SavedSearchID) as DSF
						GROUP BY DSF.FamilyPid
						HAVING COUNT(*) = 1
						
						IF OBJECT_ID('tempdb..#InventoryItems') IS NOT NULL DROP TABLE #InventoryItems
						create table #InventoryItems([Id] [int] NOT NULL,	[FamilyPid] [int] NOT NULL, [Size] [bigint] NOT NULL, [FamilyCount] int  PRIMARY KEY (Id, FamilyPid, Size))
						insert into #InventoryItems
						select Id, FamilyPid, Size, FamilyCount from InventoryItems as II
						join #OneDistinctSearchFamilyPid
						on II.FamilyPid = fpid

                                        update @results
                                         set myUniqueFamilyStats =  ( select CAST(coalesce(sum([t9].[FamilyCount]),0) as varchar(50)) + '|' +  cast(coalesce (SUM([t9].[value]),0)as varchar(50))  AS [value]
                                                                    FROM (
                                                                        SELECT [t0].[Size] AS [value], [t0].[Id], [t0].[FamilyPid], [t0].[FamilyCount]
                                                                        FROM #InventoryItems AS [t0]
                                                                        where [t0].[FamilyPid] in (
									select FamilyPid from #InventoryItems  as II
									INNER JOIN #SavedSearchResults as SSR
									ON SSR.InventoryItemID = II.ID
									WHERE SSR.SavedSearchID = mySearchId
                                                                        ) 
                                                                        
                                                                        ) AS [t9]
                                                                    WHERE ([t9].[Id] = [t9].[FamilyPid]))                            
                                        where myUniqueCount > 0
                                        
                                        drop table #OneDistinctSearchFamilyPid
                                        drop table #SavedSearchResults
                                        drop table #Inventoryitems
                                                                                                                                                                  
                                        select mySearchId as searchId, 
		                                        myUniqueCount as uniqueCount,
		                                        myUniqueFamilyStats as uniqueFamilyStats 
                                        from @results
                                        order by 2 desc")
					.WithTimeout((int)TimeSpan.FromMinutes(15).TotalSeconds)
					.Execute()
					.ToList();
			}

			// Same script, with the starting set further limited by an inlined ID list. Both
			// uniqueness and family exclusivity are judged only among those searches.
			var searchUniverseString = string.Join(",", searchUniverse);

			var query = @"declare @searchUniverse table(universeSearchId int PRIMARY KEY)
                                        insert into @searchUniverse (universeSearchId)
                                        select  ID from [dbo].[SavedSearches] 
		                                        where [Status] <> 'Deleted'
		                                        and resultCount > 0
		                                        and ID in (" + searchUniverseString + @")
		                                        
					IF OBJECT_ID('tempdb..#SavedSearchResults') IS NOT NULL DROP TABLE #SavedSearchResults
					create table #SavedSearchResults([SavedSearchID] [int] NOT NULL,	[InventoryItemID] [int] NOT NULL, PRIMARY KEY (SavedSearchID, InventoryItemID))
					insert into #SavedSearchResults
					select SavedSearchID, InventoryItemID from SavedSearchResults as SSR
					join @searchUniverse
					on SSR.SavedSearchID = universeSearchId
					
                                        declare @results table(mySearchId int PRIMARY KEY, myUniqueCount int default 0, myUniqueFamilyStats varchar(100) default('0|0'))
  
                                        insert into @results (mySearchId) 
                                         select SU.universeSearchId from @searchUniverse  as SU 
 
                                        IF OBJECT_ID('tempdb..#uniqueResults') IS NOT NULL DROP TABLE #uniqueResults
					create table #uniqueResults (uniqueSearchId int primary key, uniqueCount int default 0)
					
                                        insert into #uniqueResults   
                                        SELECT [t6].[SavedSearchID], count(*)as uniqueCount
                                        FROM (
                                            SELECT [t5].[Size] AS [value], [t0].[SavedSearchID] 
                                            FROM #SavedSearchResults AS [t0] 
                                            INNER JOIN (
                                                SELECT [t2].[InventoryItemID]
                                                FROM #SavedSearchResults AS [t2]
                                                GROUP BY [t2].[InventoryItemID]
                                                HAVING count(*) = 1
                                                ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                            INNER JOIN [dbo].[InventoryItems] AS [t5] ON [t5].[Id] = [t0].[InventoryItemID]
                                            ) AS [t6]
                                        Group by [t6].[SavedSearchID]
 
                                        update @results
                                        set myUniqueCount = uniqueCount
                                        from #uniqueResults 
                                        where mySearchId = uniqueSearchId

					drop table #uniqueResults
					
					IF OBJECT_ID('tempdb..#OneDistinctSearchFamilyPid') IS NOT NULL DROP TABLE #OneDistinctSearchFamilyPid
					create table #OneDistinctSearchFamilyPid (fpid int primary key)

					insert into #OneDistinctSearchFamilyPid
					select DSF.FamilyPid from
						(select distinct SSR.SavedSearchID, II.FamilyPid from #SavedSearchResults as SSR
						join InventoryItems as II
						on SSR.InventoryitemID = II.Id
						GROUP BY II.FamilyPid, SSR.SavedSearchID) as DSF
					GROUP BY DSF.FamilyPid
					HAVING COUNT(*) = 1
					
					IF OBJECT_ID('tempdb..#InventoryItems') IS NOT NULL DROP TABLE #InventoryItems
					create table #InventoryItems([Id] [int] NOT NULL,	[FamilyPid] [int] NOT NULL, [Size] [bigint] NOT NULL, [FamilyCount] int  PRIMARY KEY (Id, FamilyPid, Size))
					insert into #InventoryItems
					select Id, FamilyPid, Size, FamilyCount from InventoryItems as II
					join #OneDistinctSearchFamilyPid
					on II.FamilyPid = fpid

                                        update @results
                                         set myUniqueFamilyStats =  ( select CAST(coalesce(sum([t9].[FamilyCount]),0) as varchar(50)) + '|' +  cast(coalesce (SUM([t9].[value]),0)as varchar(50))  AS [value]
                                                                    FROM (
                                                                        SELECT [t0].[Size] AS [value], [t0].[Id], [t0].[FamilyPid], [t0].[FamilyCount]
                                                                        FROM #InventoryItems AS [t0]
                                                                        where [t0].[FamilyPid] in (
									select FamilyPid from #InventoryItems  as II
									INNER JOIN #SavedSearchResults as SSR
									ON SSR.InventoryItemID = II.ID
									WHERE SSR.SavedSearchID = mySearchId
                                                                        ) 
                                                                        
                                                                        ) AS [t9]
                                                                    WHERE ([t9].[Id] = [t9].[FamilyPid]))                            
                                        where myUniqueCount > 0
                                        
                                        drop table #OneDistinctSearchFamilyPid
                                        drop table #SavedSearchResults
                                        drop table #Inventoryitems
                                                                                                                                                                  
                                        select mySearchId as searchId, 
		                                        myUniqueCount as uniqueCount,
		                                        myUniqueFamilyStats as uniqueFamilyStats 
                                        from @results
                                        order by 2 desc";

			return Qex.ReturnsCollection<SearchAnalysisRecord>(ParseSearchAnalysisRecord)
				.WithText(query)
				.WithTimeout((int)TimeSpan.FromMinutes(15).TotalSeconds)
				.Execute()
				.ToList();
		}

		/// <summary>
		/// Combines GetNonUniqueDocumentCounts and GetNonUniqueDocumentFamilySize in one batch.
		/// Each hit count of 2 or more becomes one row with its item count and family parent size.
		/// Counting only covers the non-deleted, non-empty searches copied to the temp table, not
		/// all searches. Rows come ordered by hit count, highest first.
		/// </summary>
		public List<FrequentlyHitDocumentRecord> GetFrequentlyHitDocumentRecords(int[] searchUniverse = null)
		{
			/* The SearchHitCount tells the number of times the item was in a search result. 
             * The key and count refers to that number of search results in common. Ex: (2, 3) would mean three search
             * results have 2 documents in common with another search.
            */
			FrequentlyHitDocumentRecord ParseSearchHitCountRecord(DbDataReader r) => new FrequentlyHitDocumentRecord
			{
				SearchHitCount = r.GetInt32("SearchHitCount"),
				NonUniqueDocCount = r.GetInt32("NonUniqueDocCount"),
				NonUniqueFamilySize = r.GetInt64("NonUniqueFamilySize")
			};

			// Both variants share the 15-minute timeout. They differ only by the inlined ID list
			// in the search set selection.
			if (searchUniverse == null || searchUniverse.Length == 0)
			{
				return Qex.ReturnsCollection<FrequentlyHitDocumentRecord>(ParseSearchHitCountRecord)
					.WithText(@"declare @searchUniverse table(universeSearchId int PRIMARY KEY)
                        insert into @searchUniverse (universeSearchId)
                        select  ID from [dbo].[SavedSearches]
                                where [Status] <> 'Deleted'
                                and resultCount > 0
                                
                        IF OBJECT_ID('tempdb..#SavedSearchResults') IS NOT NULL DROP TABLE #SavedSearchResults
						create table #SavedSearchResults([SavedSearchID] [int] NOT NULL,	[InventoryItemID] [int] NOT NULL, PRIMARY KEY (SavedSearchID, InventoryItemID))
						insert into #SavedSearchResults
						select SavedSearchID, InventoryItemID from SavedSearchResults as SSR
						join @searchUniverse
						on SSR.SavedSearchID = universeSearchId
                                
     
                        declare @results table(mySearchHitCount int PRIMARY KEY, myNonUniqueDocCount int default 0, myNonUniqueFamilySize bigint default 0)

						insert into @results (mySearchHitCount, myNonUniqueDocCount)
						SELECT [t5].[value2] AS [Key], [t5].[value] AS [Count]
                            FROM (
                                SELECT COUNT(*) AS [value], [t4].[value] AS [value2]
                                FROM (
                                    SELECT COUNT(*) AS [value]
                                    FROM #SavedSearchResults AS [t0]
                                    INNER JOIN (
                                        SELECT COUNT(*) AS [value], [t1].[InventoryItemID]
                                        FROM #SavedSearchResults AS [t1]
                                        GROUP BY [t1].[InventoryItemID]
                                        ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                    WHERE ([t3].[value] > 1)
                                    GROUP BY [t0].[InventoryItemID]
                                    ) AS [t4]
                                GROUP BY [t4].[value]
                                ) AS [t5]
                            WHERE [t5].[value2] > 1;
                            
                            update @results
                            set myNonUniqueFamilySize = (
                            
                            SELECT SUM([t8].[value]) AS [value]
                            FROM (
                                SELECT [t7].[Size] AS [value]
                                FROM (
                                    SELECT DISTINCT [t0].[Id], [t0].[Size]
                                    FROM [dbo].[InventoryItems] AS [t0]
                                    INNER JOIN ([dbo].[InventoryItems] AS [t1]
                                        INNER JOIN (
                                            SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                            FROM #SavedSearchResults AS [t2]
                                            INNER JOIN (
                                                SELECT COUNT(*) AS [value], [t3].[InventoryItemID]
                                                FROM #SavedSearchResults AS [t3]
                                                GROUP BY [t3].[InventoryItemID]
                                                HAVING COUNT(*) > 1
                                                ) AS [t5] ON [t2].[InventoryItemID] = [t5].[InventoryItemID]
                                            GROUP BY [t2].[InventoryItemID]
                                            ) AS [t6] ON [t1].[Id] = [t6].[InventoryItemID]) ON [t0].[FamilyPid] = [t1].[FamilyPid]
                                    WHERE ([t0].[Id] = [t0].[FamilyPid]) AND ([t6].[value] = mySearchHitCount)
                                    ) AS [t7]
                                ) AS [t8]
                                
                                )
                                
                                drop table #SavedSearchResults
                                
                                select mySearchHitCount as SearchHitCount, 
							myNonUniqueDocCount as NonUniqueDocCount,
							myNonUniqueFamilySize as NonUniqueFamilySize  
						from @results
                                order by 1 desc")
					.WithTimeout((int)TimeSpan.FromMinutes(15).TotalSeconds)
					.Execute()
					.ToList();
			}

			// The universe IDs are integers placed in the IN clause of the first insert, so every
			// later step sees only those searches' results.
			var searchUniverseString = string.Join(",", searchUniverse);

			var query = @"declare @searchUniverse table(universeSearchId int PRIMARY KEY)
                        insert into @searchUniverse (universeSearchId)
                        select  ID from [dbo].[SavedSearches]
                                where [Status] <> 'Deleted'
                                and resultCount > 0
                                and ID in (" + searchUniverseString + @")
                        
                        IF OBJECT_ID('tempdb..#SavedSearchResults') IS NOT NULL DROP TABLE #SavedSearchResults
						create table #SavedSearchResults([SavedSearchID] [int] NOT NULL,	[InventoryItemID] [int] NOT NULL, PRIMARY KEY (SavedSearchID, InventoryItemID))
						insert into #SavedSearchResults
						select SavedSearchID, InventoryItemID from SavedSearchResults as SSR
						join @searchUniverse
						on SSR.SavedSearchID = universeSearchId
                                
     
                        declare @results table(mySearchHitCount int PRIMARY KEY, myNonUniqueDocCount int default 0, myNonUniqueFamilySize bigint default 0)

						insert into @results (mySearchHitCount, myNonUniqueDocCount)
						SELECT [t5].[value2] AS [Key], [t5].[value] AS [Count]
                            FROM (
                                SELECT COUNT(*) AS [value], [t4].[value] AS [value2]
                                FROM (
                                    SELECT COUNT(*) AS [value]
                                    FROM #SavedSearchResults AS [t0]
                                    INNER JOIN (
                                        SELECT COUNT(*) AS [value], [t1].[InventoryItemID]
                                        FROM #SavedSearchResults AS [t1]
                                        GROUP BY [t1].[InventoryItemID]
                                        ) AS [t3] ON [t0].[InventoryItemID] = [t3].[InventoryItemID]
                                    WHERE ([t3].[value] > 1)
                                    GROUP BY [t0].[InventoryItemID]
                                    ) AS [t4]
                                GROUP BY [t4].[value]
                                ) AS [t5]
                            WHERE [t5].[value2] > 1;
                            
                            update @results
                            set myNonUniqueFamilySize = (
                            
                            SELECT SUM([t8].[value]) AS [value]
                            FROM (
                                SELECT [t7].[Size] AS [value]
                                FROM (
                                    SELECT DISTINCT [t0].[Id], [t0].[Size]
                                    FROM [dbo].[InventoryItems] AS [t0]
                                    INNER JOIN ([dbo].[InventoryItems] AS [t1]
                                        INNER JOIN (
                                            SELECT COUNT(*) AS [value], [t2].[InventoryItemID]
                                            FROM #SavedSearchResults AS [t2]
                                            INNER JOIN (
                                                SELECT COUNT(*) AS [value], [t3].[InventoryItemID]
                                                FROM #SavedSearchResults AS [t3]
                                                GROUP BY [t3].[InventoryItemID]
                                                HAVING COUNT(*) > 1
                                                ) AS [t5] ON [t2].[InventoryItemID] = [t5].[InventoryItemID]
                                            GROUP BY [t2].[InventoryItemID]
                                            ) AS [t6] ON [t1].[Id] = [t6].[InventoryItemID]) ON [t0].[FamilyPid] = [t1].[FamilyPid]
                                    WHERE ([t0].[Id] = [t0].[FamilyPid]) AND ([t6].[value] = mySearchHitCount)
                                    ) AS [t7]
                                ) AS [t8]
                                
                                )
                                
                                drop table #SavedSearchResults
                                
                                select mySearchHitCount as SearchHitCount, 
							myNonUniqueDocCount as NonUniqueDocCount,
							myNonUniqueFamilySize as NonUniqueFamilySize  
						from @results
                                order by 1 desc";

			return Qex.ReturnsCollection<FrequentlyHitDocumentRecord>(ParseSearchHitCountRecord)
				.WithText(query)
				.WithTimeout((int)TimeSpan.FromMinutes(15).TotalSeconds)
				.Execute()
				.ToList();
		}

		/// <summary>
		/// Notifies any listeners of the OnExeuctionInfo event which provides status information on the search process
		/// </summary>
		/// <param name="searchExecutionInfo"></param>
		private void RaiseExecutionInfo(SearchExecutionInfo searchExecutionInfo)
		{
			// Handlers run synchronously on the raising thread, so a slow handler holds up the
			// search worker that raised it.
			if (OnExecutionInfo != null)
			{
				OnExecutionInfo(searchExecutionInfo);
			}
		}

		/// <summary>
		/// Returns the number of workers that should be used to execute the search with.
		/// </summary>
		/// <returns></returns>
		private int WorkerCount
		{
			get
			{
				// A configured NumberOfSearchWorkers other than 0 is used as it is. A value of 0
				// means the processor count capped at 8: 16 cores give 8 workers and 4 cores give
				// 4.
				var workerCount = EdaCase.Properties.NumberOfSearchWorkers;
				if (workerCount == 0)
				{
					workerCount = (System.Environment.ProcessorCount > 8) ? 8 : System.Environment.ProcessorCount;
				}
				return workerCount;
			}
		}

		/// <summary>
		/// Executes the passed in search and returns the relevant ItemIds for the documents.  Used for facet searching.
		/// </summary>
		/// <param name="searchRequest"></param>
		/// <param name="originalSearch">Original saved search - necessary for filtering criteria</param>
		/// <returns></returns>
		public IEnumerable<int> ExecuteFacetSearch(string searchRequest, SavedSearch originalSearch)
		{
			// Applies the original search's date range and filters to the searchable items, then
			// runs the new request over them. Nothing is stored, and filter errors propagate to
			// the caller.
			var filteredItems = GetItemsToIncludeInThisSearch(originalSearch, EdaCase.InventoryItemModel.GetItemsIncludedSearch());

			var search = new Search.Search(EdaCase);
			search.Execute(searchRequest, filteredItems);

			return search.SearchResults.GetInventoryItemIDs();
		}

		/// <summary>
		/// Executes the search. Executes just the passed search.
		/// </summary>
		/// <param name="savedSearch">Search to execute.</param>
		public void Execute(SavedSearch savedSearch)
		{
			// Wraps the single search and runs the full dependency-aware path.
			Execute(new[] { savedSearch });
		}

		/// <summary>
		/// Execute the searches. Two phased approach.  First phase we compute which searches can be ran based on their depedancies being satisfied 
		/// second phase is to actually execute the satisfied searches.
		/// </summary>
		/// <param name="savedSearches">These should only be those that have been saved within the background job.  SavedSearchModel. AddSavedSearch</param>
		public void Execute(IEnumerable<SavedSearch> savedSearches)
		{
			// When indexing is off, the given searches are set to Error and saved, two progress
			// messages are raised, and nothing runs.
			if (!EdaCase.Properties.IndexingEnabled)
			{
				RaiseExecutionInfo(new SearchExecutionInfo { Text = IndexerDisabledMessage });
				SetSearchesByIndexerStatus(savedSearches);
				RaiseExecutionInfo(new SearchExecutionInfo { Text = "No searches performed." });

				return;
			}

			RaiseExecutionInfo(new SearchExecutionInfo { Text = string.Format("Initializing search with {0} workers", WorkerCount) });
			RaiseExecutionInfo(new SearchExecutionInfo { Text = "Getting items included in search..." });

			var filteredItems = EdaCase.InventoryItemModel.GetItemsIncludedSearch();

			RaiseExecutionInfo(new SearchExecutionInfo { Text = "Items to search count: " + filteredItems.Count });

			var inventoryFileSizeHelper = new InventoryFileSizeHelper(EdaCase);

			RaiseExecutionInfo(new SearchExecutionInfo { Text = "Created size calculator..." });

			// Working copy that grows to include searches that the requested searches filter on.
			var additionalSearchesToExecute = savedSearches.ToList();
			var savedSearchDependancyHelper = new SavedSearchDependancyHelper(EdaCase, false);
			// Only searches with an other-search or tag filter can depend on other searches. Each
			// of their filter searches not already listed is added. A search whose filters cannot
			// be resolved is removed, set to Error and saved instead.
			foreach (SavedSearch searchWithFilter in savedSearches.Where(x => x.IsOtherSearchFilterEnabled || x.IsTagsFilterEnabled))
			{
				try
				{
					var filterSearches = savedSearchDependancyHelper.GetAllSavedSearchFilters(searchWithFilter);
					foreach (var filterSearch in filterSearches)
					{
						if (!additionalSearchesToExecute.Any(x => x.ID == filterSearch.ID))
						{
							additionalSearchesToExecute.Add(filterSearch);
						}
					}
				}
				catch (InvalidSearchFilterException invalidSearchFilterException)
				{
					additionalSearchesToExecute.Remove(searchWithFilter);
					searchWithFilter.Status = SavedSearchState.Error;
					searchWithFilter.Errors = invalidSearchFilterException.Message;
					UpdateOrAdd(searchWithFilter);
				}
			}
			// Completed searches are dropped unless ForceExecution is set. Filter searches already
			// Completed are therefore not rerun and act only as inputs.
			additionalSearchesToExecute = additionalSearchesToExecute.Where(x => x.Status != SavedSearchState.Completed || x.ForceExecution).ToList();

			RaiseExecutionInfo(new SearchExecutionInfo { Text = "Clearing results from previous searches..." });
			// When every non-deleted search is about to rerun, the whole results table is
			// truncated in one step. For example, with searches {1,2,3} all queued, the Except is
			// empty and the table is truncated. With only {1,2} queued, 3 remains and per-search
			// deletes are used.
			if (!EdaCase
				.SavedSearches
				.GetAllSavedSearches()
				.Where(ss => ss.Status != SavedSearchState.Deleted)
				.Select(s => s.ID)
				.Except(additionalSearchesToExecute.Select(s => s.ID))
				.Any())
			{
				DeleteAllSavedSearchResults();
			}
			
			// Per-search deletion still runs after a truncate, where it finds nothing. Facets are
			// overwritten with an empty list.
			foreach (SavedSearch savedSearch in additionalSearchesToExecute)
			{
				DeleteSavedSearchResults(savedSearch);
				SaveFacets(savedSearch, new List<Facet>());

				// A null ResultCount marks the result as not yet known. The cleared state and
				// Ready status are set on the in-memory objects that the batch loop tests.
				savedSearch.ResultCount = null;
				savedSearch.Size = 0;
				savedSearch.FamilySize = 0;
				savedSearch.UniqueFamilyResultCount = 0;
				savedSearch.Errors = string.Empty;
				savedSearch.LastEdited = DateTime.UtcNow;
				savedSearch.Status = SavedSearchState.Ready;
			}
			RaiseExecutionInfo(new SearchExecutionInfo { Text = "Saving cleared state of all searches to execute..." });

			// Sync save those we changed above
			foreach (var savedSearch in additionalSearchesToExecute)
			{
				// Saved one at a time through the case instance with the shared helper. Each save
				// can also mark the search's dependants OutOfDate.
				EdaCase.SavedSearches.UpdateOrAdd(savedSearch, savedSearchDependancyHelper);
			}

			//while we have saved searches to execute, continue run this loop
			while (additionalSearchesToExecute.Any(x => x.Status == SavedSearchState.Ready))
			{
				// A new helper is created for each pass before dependency checks run.
				savedSearchDependancyHelper = new SavedSearchDependancyHelper(EdaCase, false);
				var savedSearchesToBatch = new List<SavedSearch>();

				foreach (SavedSearch savedSearchToBatch in additionalSearchesToExecute.Where(x => x.Status == SavedSearchState.Ready))
				{
					// A search that filters on others is checked in order. It errors if it appears
					// among its own filters. It is batched if all its filter searches are
					// Completed. It errors if any filter search is Deleted or Error. Otherwise it
					// stays Ready for a later pass. For example, A filters on B and both are
					// Ready: pass 1 runs B, and pass 2 finds B Completed and runs A.
					if (savedSearchToBatch.IsOtherSearchFilterEnabled || savedSearchToBatch.IsTagsFilterEnabled)
					{
						SavedSearch[] dependantSearches = null;
						try
						{
							dependantSearches = savedSearchDependancyHelper.GetAllSavedSearchFilters(savedSearchToBatch);
						}
						catch (InvalidSearchFilterException invalidSearchFilterException)
						{
							savedSearchToBatch.Status = SavedSearchState.Error;
							savedSearchToBatch.Errors = invalidSearchFilterException.Message;
							UpdateOrAdd(savedSearchToBatch, savedSearchDependancyHelper);
							continue;
						}
						// The filter-search statuses come from the helper, not from the in-memory
						// list. What the previous batch saved is what decides readiness.
						if (dependantSearches.Any(x => x.ID == savedSearchToBatch.ID))
						{
							savedSearchToBatch.Status = SavedSearchState.Error;
							savedSearchToBatch.Errors = "Circular reference detected in this SavedSearch.";
							UpdateOrAdd(savedSearchToBatch, savedSearchDependancyHelper);
						}
						else if (dependantSearches.All(x => x.Status == SavedSearchState.Completed))
						{
							savedSearchesToBatch.Add(savedSearchToBatch);
						}
						else if (dependantSearches.Any(x => x.Status == SavedSearchState.Deleted))
						{
							var deletedSearchIds = string.Join(",", dependantSearches.Where(x => x.Status == SavedSearchState.Deleted).Select(x => x.ID));
							savedSearchToBatch.Status = SavedSearchState.Error;
							savedSearchToBatch.Errors = string.Format("Error: This search depends on the following deleted searches [{0}]", deletedSearchIds);
							UpdateOrAdd(savedSearchToBatch, savedSearchDependancyHelper);
						}
						else if (dependantSearches.Any(x => x.Status == SavedSearchState.Error))
						{
							var erroredSearchIds = string.Join(",", dependantSearches.Where(x => x.Status == SavedSearchState.Error).Select(x => x.ID));
							savedSearchToBatch.Status = SavedSearchState.Error;
							savedSearchToBatch.Errors = string.Format("Error: This search depends on the following errored searches [{0}]", erroredSearchIds);
							UpdateOrAdd(savedSearchToBatch, savedSearchDependancyHelper);
						}
					}
					else
					{
						savedSearchesToBatch.Add(savedSearchToBatch);
					}
				}
				// With nothing batchable but searches still Ready, no later pass could change
				// that. Every remaining Ready search is set to Error and the loop stops, which
				// prevents an endless loop.
				if (savedSearchesToBatch.Count == 0)
				{
					int filteredSearchCount = additionalSearchesToExecute.Where(x => x.Status == SavedSearchState.Ready).Count();
					if (filteredSearchCount > 0)
					{
						foreach (SavedSearch savedSearchToError in additionalSearchesToExecute.Where(x => x.Status == SavedSearchState.Ready))
						{
							savedSearchToError.Status = SavedSearchState.Error;
							savedSearchToError.Errors = "Could not successfully execute search that this search depends on.";
							EdaCase.SavedSearches.UpdateOrAdd(savedSearchToError, savedSearchDependancyHelper);
						}
						RaiseExecutionInfo(new SearchExecutionInfo { Text = @"Error: Searches are pending that cannot be executed because dependent searches can not be batched.  If this error is encountered, please contact technical support immediately." });
						break;
					}
				}

				RaiseExecutionInfo(new SearchExecutionInfo { Text = string.Format("Starting new batch with {0} searches", savedSearchesToBatch.Count) });

				// Each search in the batch ends as Completed or Error on the same objects. Once
				// every search is handled, no Ready entries remain and the while loop ends.
				Execute(savedSearchesToBatch, filteredItems, inventoryFileSizeHelper);

			}
			RaiseExecutionInfo(new SearchExecutionInfo { Text = @"Searches Complete!!!" });
		}



		/// <summary>
		/// Does the dirty work of setting up the Parallel.ForEach to run the search and store the results.
		/// </summary>
		/// <param name="savedSearches">Saved searches that need to be executed</param>
		/// <param name="filteredItems">Documents to be search</param>
		/// <param name="inventoryFileSizeHelper">For getting document size calculations</param>
		private void Execute(IEnumerable<SavedSearch> savedSearches, ICollection<IndexItem> filteredItems, InventoryFileSizeHelper inventoryFileSizeHelper)
		{
			// Runs the batch with at most WorkerCount searches at a time. Each search stores its
			// own results, sizes, audit entry and row.
			Parallel.ForEach(
				savedSearches,
				new ParallelOptions { MaxDegreeOfParallelism = WorkerCount },
				(currentSearchToExecute, loopState) =>
				{
					// The status list admits the Ready searches sent by the public Execute, as
					// well as forced or never-run searches.
					if (currentSearchToExecute.ForceExecution ||
						!currentSearchToExecute.LastExecuted.HasValue ||
						currentSearchToExecute.Status == SavedSearchState.Ready ||
						currentSearchToExecute.Status == SavedSearchState.OutOfDate ||
						currentSearchToExecute.Status == SavedSearchState.Error ||
						currentSearchToExecute.Status == SavedSearchState.Canceled
					)
					{
						var stopwatch = Stopwatch.StartNew();
						try
						{
							// The Executing status is only set in memory. The row is not saved
							// until the finally block.
							currentSearchToExecute.Status = SavedSearchState.Executing;
							// Filter failures throw InvalidSearchFilterException here and take the
							// catch path like any search error.
							var searchitems = GetItemsToIncludeInThisSearch(currentSearchToExecute, filteredItems);
							IEnumerable<int> searchIDsToStore = new int[0];

							// A blank term returns every item that passes the filters, so the
							// result count is the number of filtered items and no facets are
							// saved.
							if (string.IsNullOrWhiteSpace(currentSearchToExecute.SearchTerm))
							{
								searchIDsToStore = searchitems.Select(x => x.InventoryID);
								currentSearchToExecute.ResultCount = searchIDsToStore.Count();
							}
							else
							{
								//Execute Search
								var search = new Search.Search(EdaCase);
								search.Execute(currentSearchToExecute.SearchTerm, searchitems);

								currentSearchToExecute.ResultCount = search.SearchResults.Count;

								searchIDsToStore = search.SearchResults.GetInventoryItemIDs();

								//Save Facets
								SaveFacets(currentSearchToExecute, search.SearchResults.Facets);
							}

							//Save item ids
							StoreItemIDs(currentSearchToExecute, searchIDsToStore);
							// Size, family count and family size are all computed by the shared
							// helper from the same stored ID set.
							currentSearchToExecute.Size = inventoryFileSizeHelper.GetSize(searchIDsToStore);
							currentSearchToExecute.UniqueFamilyResultCount = inventoryFileSizeHelper.GetFamilyCount(searchIDsToStore);
							currentSearchToExecute.FamilySize = inventoryFileSizeHelper.GetFamilySize(searchIDsToStore);
							currentSearchToExecute.Status = SavedSearchState.Completed;
						}
						catch (Exception e)
						{
							// On failure the result count becomes null, any partly stored results
							// and facets are removed, and Errors gets a prefix chosen by exception
							// type followed by the message. For example: "Invalid search term: "
							// plus the exception text.
							currentSearchToExecute.ResultCount = null;

							//undo basic results
							DeleteSavedSearchResults(currentSearchToExecute);
							SaveFacets(currentSearchToExecute, new List<Facet>());

							if (e is InvalidSearchRequestException)
							{
								currentSearchToExecute.Errors = "Invalid search request: ";
							}
							else if (e is InvalidSearchTermException)
							{
								currentSearchToExecute.Errors = "Invalid search term: ";
							}
							else if (e is InvalidSearchFilterException)
							{
								currentSearchToExecute.Errors = "Invalid search filter: ";
							}
							else if (e is ThreadAbortException)
							{
								currentSearchToExecute.Errors = "Search was canceled: ";
							}
							else
							{
								currentSearchToExecute.Errors = "Unknown error occurred: ";
							}

							currentSearchToExecute.Errors += e.Message;
							currentSearchToExecute.Status = SavedSearchState.Error;
						}
						finally
						{
							// LastExecuted is set on success and on failure alike. Later stale
							// checks in SetSearchesOutOfDate compare against this time.
							currentSearchToExecute.LastExecuted = DateTime.UtcNow;
							// The audit entry records the result count as text, or "-1" when the
							// count is null after a failure.
							EdaCase.AuditModel.AddAudit(
								AuditAction.ExecuteSearch,
								typeof(SavedSearch).ToString(),
								currentSearchToExecute.ID,
								"",
								(currentSearchToExecute.ResultCount.HasValue) ? currentSearchToExecute.ResultCount.ToString() : "-1");
							stopwatch.Stop();

							// PrivateMemorySize64 is in bytes. Whole-number division by 1048576
							// converts it to mebibytes, so 3,221,225,472 bytes becomes 3072.
							var megabytes = Process.GetCurrentProcess().PrivateMemorySize64;
							if (megabytes > 0)
							{
								megabytes = megabytes / 1048576;
							}

							try
							{
								// The row is saved through UpdateOrAdd, so dependants of this
								// search are marked OutOfDate as part of the save.
								UpdateOrAdd(currentSearchToExecute);
							}
							catch (DuplicateSearchTermException)
							{
								//Ignore this exception.  This would be thrown if two searches with the same search term are done together.
							}

							//Raise event to notify listener of search info.
							var searchExecutionInfo = new SearchExecutionInfo
							{
								SearchCompleted = true,
								SearchID = currentSearchToExecute.ID,
								ResultCount = currentSearchToExecute.ResultCount ?? 0,
								ElapsedTime = stopwatch.Elapsed
							};
							// One completion event per search, with a result count of 0 when the
							// count is null.
							RaiseExecutionInfo(searchExecutionInfo);
						}
					}
				});
		}

		/// <summary>
		/// Returns the inventory Ids associated with the search
		/// </summary>
		/// <param name="edaCase"></param>
		/// <param name="savedSearch"></param>
		/// <returns></returns>
		internal ICollection<int> GetInventoryIdSearchResults(IEdaCase edaCase, SavedSearch savedSearch)
		{
			// Reads through the edaCase argument, not this instance's case.
			return edaCase.SavedSearchModel.GetInventoryIdSearchResults(savedSearch.ID);
		}

		/// <summary>
		/// Returns the results for presenting an object model independent lazy query used to iterate over results
		/// </summary>
		/// <param name="savedSearch"></param>
		/// <returns></returns>
		public LazyQuery<InventoryItem> GetLazyQuery(SavedSearch savedSearch)
		{
			// Pages come from the model by page and size for this search. The total is taken from
			// ResultCount, so a search that never ran reports 0 items.
			return new LazySqlQuery<InventoryItem>(
				(p, n) => EdaCase.InventoryItemModel.GetPagedInventoryItemsForSearch(p, n, savedSearch.ID),
				savedSearch.ResultCount ?? 0);
		}

		/// <summary>
		/// Returns the results for presenting an object model independent lazy query used to iterate over results
		/// </summary>
		/// <param name="ids"></param>
		/// <returns></returns>
		public LazyQuery<InventoryItem> GetLazyQuery(IEnumerable<int> ids)
		{
			// Pages are 1-based: p = 3 and n = 50 skip 100 IDs and take 50. The ID sequence is
			// enumerated once for the total and again for each page.
			return new LazySqlQuery<InventoryItem>(
				(p, n) =>
				{
					var sidsSkipped = ids.Skip((p - 1) * n);
					var sidsTaken = sidsSkipped.Take(n);
					return EdaCase.InventoryItemModel.GetInventoryItemsByIds(sidsTaken, false).ToList();
				},
				ids.Count());
		}

		/// <summary>
		/// Gets the inventory item Ids for the succesfully ran search
		/// </summary>
		/// <param name="savedSearch"></param>
		/// <returns></returns>
		public IEnumerable<int> GetItems(SavedSearch savedSearch)
		{
			// Returns the stored result IDs as saved by StoreItemIDs.
			return EdaCase.SavedSearchModel.GetInventoryIdSearchResults(savedSearch.ID);
		}

		/// <summary>
		/// Deletes saved search results for the saved search it passed in.
		/// </summary>
		/// <param name="savedSearch">Saved search to delete results for</param>
		private void DeleteSavedSearchResults(SavedSearch savedSearch)
		{
			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
			{
				conn.Open();

				using (var comm = conn.CreateCommand())
				{
					// Deletes in chunks of 1000 rows, repeating until a statement removes nothing.
					// For example, 2500 rows take passes of 1000, 1000, 500, then 0.
					comm.CommandText = @"DELETE TOP(1000) FROM SavedSearchResults WHERE SavedSearchID = @SavedSearchID";
					comm.Parameters.AddWithValue("@SavedSearchID", savedSearch.ID);
					// The case's command timeout applies to each chunk statement, not to the whole
					// loop.
					comm.CommandTimeout = EdaCase.Properties.CommandTimeout;

					//erase only 1000 rows at a time
					while (comm.ExecuteNonQuery() > 0)
					{
					}
				}
			}
		}

		/// <summary>
		/// Deletes all saved search results for all saved search when the search is executed.
		/// </summary>
		private void DeleteAllSavedSearchResults()
		{
			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
			{
				conn.Open();

				using (var comm = conn.CreateCommand())
				{
					// Called only when every non-deleted search is about to rerun, so no results
					// that should be kept are lost.
					comm.CommandText = @"TRUNCATE TABLE SavedSearchResults";
					comm.CommandTimeout = EdaCase.Properties.CommandTimeout;
					comm.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Records the inventoryItemIDs for this saved search to the database, limited to 1000 at at time
		/// </summary>
		/// <param name="savedSearch">Saved search being executed</param>
		/// <param name="inventoryItemIDs">Inventory items that are returned from this search</param>
		private void StoreItemIDs(SavedSearch savedSearch, IEnumerable<int> inventoryItemIDs)
		{
			// An unsaved search (ID 0) or a null ID list stores nothing. Otherwise the IDs go to
			// the InsertSearchResults procedure 1000 at a time as an int list parameter. For
			// example, 2300 IDs take calls of 1000, 1000 and 300.
			if (savedSearch.ID > 0 && inventoryItemIDs != null)
			{
				int count = 0;
				int[] inventoryIdsSubset;
				// Skip and Take re-enumerate inventoryItemIDs on every pass, and ToArray fixes
				// each chunk before it is sent.
				while ((inventoryIdsSubset = inventoryItemIDs.Skip(count).Take(1000).ToArray()).Any())
				{
					count += inventoryIdsSubset.Length;

					Qex.ReturnsNothing()
					.WithText("dbo.InsertSearchResults")
					.WithCommandType(CommandType.StoredProcedure)
					.AddIntParameter("@searchId", savedSearch.ID)
					.AddIntListParameter("@resultsToSave", inventoryIdsSubset)
					.Execute();
				}
			}
		}

		/// <summary>
		/// Returns the facets for the provided search ID
		/// </summary>
		/// <param name="savedSearch"></param>
		/// <returns></returns>
		public List<Facet> GetFacets(SavedSearch savedSearch)
		{
			// Facets are stored as one serialized value on the search row. A missing or blank
			// value gives an empty list.
			var facets = new List<Facet>();

			using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
			{
				conn.Open();

				using (var comm = conn.CreateCommand())
				{
					comm.CommandText = @"SELECT Facets FROM SavedSearches WHERE ID = @ID";
					comm.Parameters.AddWithValue("@ID", savedSearch.ID);
					var data = EdaDbUtil.ScalarToString(comm.ExecuteScalar());
					if (!string.IsNullOrWhiteSpace(data))
					{
						facets = SerializationHelper.Deserialize<List<Facet>>(data);
						// Fields are sorted, then each facet's words, using String.CompareTo,
						// which compares by the current culture.
						facets.Sort((x, y) => x.Field.CompareTo(y.Field));
						foreach (var facet in facets)
						{
							facet.Items.Sort((x, y) => x.Word.CompareTo(y.Word));
						}
					}
				}
			}
			return facets;
		}

		/// <summary>
		/// Stores the facets in the provided search
		/// </summary>
		/// <param name="savedSearch"></param>
		/// <param name="facets"></param>
		private void SaveFacets(SavedSearch savedSearch, List<Facet> facets)
		{
			// Unsaved searches are skipped. Saving an empty list overwrites the stored facets,
			// which is how they are cleared.
			if (savedSearch.ID > 0 && facets != null && facets != null)
			{
				var xmlString = SerializationHelper.Serialize(facets);

				using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString(false)))
				{
					conn.Open();

					using (var comm = conn.CreateCommand())
					{
						comm.CommandText = @"UPDATE SavedSearches SET Facets = @Facets WHERE ID = @ID";
						comm.Parameters.AddWithValue("@ID", savedSearch.ID);
						comm.Parameters.AddWithValue("@Facets", xmlString);
						comm.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Adds a new search to the case. Does not queue the search to be executed
		/// </summary>
		/// <param name="searchTerm"></param>
		/// <returns></returns>
		public SavedSearch AddSearch(string searchTerm)
		{
			// The term is trimmed and saved through UpdateOrAdd's add path. That path audits the
			// add, resolves labels and returns the stored copy.
			var savedSearch = SavedSearch.GetNewSavedSearch();
			savedSearch.SearchTerm = searchTerm.Trim();

			savedSearch = UpdateOrAdd(savedSearch);

			return savedSearch;
		}

		/// <summary>
		/// Adds a new search to the case. Does not queue the search to be executed
		/// </summary>
		/// <param name="searchTerms"></param>
		/// <returns></returns>
		public SavedSearch[] AddSearches(IEnumerable<string> searchTerms)
		{
			// Adds each term straight through the model, without UpdateOrAdd, so no date check,
			// label resolution or dependant marking takes place. One audit entry per search is
			// queued and all are written in a single SaveAll.
			List<SavedSearch> searchesAdded = new List<SavedSearch>();

			foreach (string searchTerm in searchTerms)
			{
				var savedSearch = SavedSearch.GetNewSavedSearch();
				savedSearch.SearchTerm = searchTerm.Trim();

				savedSearch = EdaCase.SavedSearchModel.AddSavedSearch(savedSearch);

				searchesAdded.Add(savedSearch);
			}

			foreach (var searchAdded in searchesAdded)
			{
				EdaCase.AuditModel.QueueAudit(AuditAction.EditSavedSearch, typeof(SavedSearch).ToString(), searchAdded.ID, "", GetAuditText(searchAdded));
			}

			EdaCase.AuditModel.SaveAll();

			return searchesAdded.ToArray();
		}

		/// <summary>
		/// Central save path. It validates the date range when the term changed, resolves filter
		/// labels, then adds (ID 0) or updates with auditing. Changed searches have their
		/// dependants marked OutOfDate, and the row is reloaded and returned. The return value is a
		/// new object from the model. Callers that keep the object they passed in do not see the
		/// reloaded values.
		/// </summary>
		public SavedSearch UpdateOrAdd(SavedSearch savedSearch, SavedSearchDependancyHelper savedSearchDependancyHelper = null)
		{
			if (savedSearchDependancyHelper == null)
				savedSearchDependancyHelper = new SavedSearchDependancyHelper(EdaCase, true);

			// The date range is checked only when the term changed. A saved search with a stored
			// out-of-range date can be updated as long as its term stays unchanged.
			if (savedSearch.SearchTermChanged && !IsSearchDateRangeValid(savedSearch.StartDate, savedSearch.EndDate))
			{
				throw new InvalidSearchdateRangeException("The specified date range is invalid");
			}

			ResolveSavedSearchFilterLabels(savedSearch);

			savedSearch.LastEdited = DateTime.UtcNow;

			// New rows get a trimmed name and term plus LastEditedTerm before the insert. The ID
			// assigned by the model is then used for the audit entry.
			if (savedSearch.ID == 0)
			{
				savedSearch.Name = savedSearch.Name.Trim();
				savedSearch.SearchTerm = savedSearch.SearchTerm.Trim();
				savedSearch.LastEditedTerm = DateTime.UtcNow;

				savedSearch = EdaCase.SavedSearchModel.AddSavedSearch(savedSearch);

				EdaCase.AuditModel.AddAudit(AuditAction.AddSavedSearch, "SavedSearch", savedSearch.ID, "", GetAuditText(savedSearch));
			}
			else
			{
				if (savedSearch.SearchNameChanged)
				{
					savedSearch.Name = savedSearch.Name.Trim();
				}
				// The audit is written before trimming, so it records the term as given.
				if (savedSearch.SearchTermChanged)
				{
					EdaCase.AuditModel.AddAudit(AuditAction.EditSavedSearch, "SavedSearch", savedSearch.ID, "", GetAuditText(savedSearch));

					savedSearch.SearchTerm = savedSearch.SearchTerm.Trim();
					savedSearch.LastEditedTerm = DateTime.UtcNow;
				}

				savedSearch = EdaCase.SavedSearchModel.UpdateSavedSearch(savedSearch);
				
				savedSearch.SearchTermChanged = true; //Force validation in all dependants 
			}

			// After any update this is true, because of the forced flag above. After an add it
			// follows the caller's flag.
			if (savedSearch.SearchTermChanged)
			{
				//since this is a stored procedure, without the search id coming back from the update/add method an entire refresh would be needed
				SetSearchesOutOfDate(savedSearch, savedSearchDependancyHelper);
			}

			// The flags are reset on the object being returned by reference, which after an update
			// is the model's copy.
			savedSearch.SearchTermChanged = false;
			savedSearch.SearchNameChanged = false;

			return EdaCase.SavedSearchModel.GetSavedSearch(savedSearch.ID);
		}

		/// <summary>
		/// Builds the term, then start and end dates in short date format (empty when null), then
		/// one line per stored filter ordered by type, as "Type (Id) Label". For example: "foo",
		/// "[Start: ]", "[End: 1/2/2020]", "CustodianFilter (4) Smith".
		/// </summary>
		private string GetAuditText(SavedSearch savedSearch)
		{
			var auditText = savedSearch.SearchTerm
			 + Environment.NewLine + "[Start: " + (savedSearch.StartDate == null ? "" : savedSearch.StartDate.Value.ToShortDateString()) + "]"
			 + Environment.NewLine + "[End: " + (savedSearch.EndDate == null ? "" : savedSearch.EndDate.Value.ToShortDateString()) + "]";

			var filters = EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(savedSearch.ID);
			if (filters.Count > 0)
			{
				foreach (var filter in filters.OrderBy(x => x.FilterType))
				{
					auditText = auditText
					 + Environment.NewLine + filter.FilterType.ToString() + " (" + filter.Id.ToString() + ") " + filter.Label;
				}
			}

			return auditText;
		}

		/// <summary>
		/// A null bound is always allowed. A bound outside FilterValues' minimum and maximum fails,
		/// and so does a start after the end. Equal start and end dates are valid.
		/// </summary>
		public static bool IsSearchDateRangeValid(DateTime? startDate, DateTime? endDate)
		{
			bool dateRangeValid = true;

			if (startDate != null && (startDate < FilterValues.MinimumAllowableDate || startDate > FilterValues.MaximumAllowableDate))
				dateRangeValid = false;
			else if (endDate != null && (endDate < FilterValues.MinimumAllowableDate || endDate > FilterValues.MaximumAllowableDate))
				dateRangeValid = false;
			else if (startDate != null && endDate != null && startDate > endDate)
				dateRangeValid = false;

			return dateRangeValid;
		}

		/// <summary>
		/// Narrows the case's searchable items for one search. First comes the date range. Then,
		/// for each filter type, the items matched by its include filters are combined and
		/// intersected with the current set. Items matched by exclude filters of any type are
		/// removed at the end. For example, items {1..5}, custodian include {1,2,3}, tag include
		/// {2,3,4} and folder exclude {3} give {2}.
		/// </summary>
		private ICollection<IndexItem> GetItemsToIncludeInThisSearch(SavedSearch savedSearch, ICollection<IndexItem> itemsToInclude)
		{
			//default list
			ICollection<IndexItem> filteredItems = itemsToInclude;

			// The date filter applies when either bound is set. It keeps only items whose IDs the
			// filters model returns for that range.
			if (savedSearch.StartDate != null || savedSearch.EndDate != null)
			{
				var itemsFromDateRangeFilter = EdaCase.FiltersModel.GetSearchableItems(savedSearch.StartDate, savedSearch.EndDate);
				var dateRangeItemsToInclude = new HashSet<int>(itemsFromDateRangeFilter);

				filteredItems = itemsToInclude.Where(x => dateRangeItemsToInclude.Contains(x.InventoryID)).ToArray();
			}

			// Used to hold the filters found to be excluded
			var filteredOutIDs = new List<int>();

			var allSavedSearchFilters = EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(savedSearch.ID);

			// Enum.GetValues lists every SavedSearchFilterType in numeric order. A new enum value
			// without a case here reaches default and makes every search throw.
			foreach (SavedSearchFilterType savedSearchFiltertype in Enum.GetValues(typeof(SavedSearchFilterType)))
			{
				var featureFilteredIDs = new List<int>();
				bool thereWasItemsToIncludeForThisFilter = false;
				switch (savedSearchFiltertype)
				{
					case SavedSearchFilterType.CustodianFilter:
						if (savedSearch.IsCustodianFilterEnabled)
						{
							// Set only when the type has at least one include filter. A type with
							// only exclude filters adds to filteredOutIDs but does not narrow the
							// set.
							thereWasItemsToIncludeForThisFilter = allSavedSearchFilters.Any(x => x.FilterType == savedSearchFiltertype && x.IncludeFilterResults);

							var custodians = EdaCase.CustodianModel.GetAllCustodians();

							foreach (var savedSearchFilter in allSavedSearchFilters.Where(x => x.FilterType == savedSearchFiltertype))
							{
								// A custodian filter whose custodian no longer exists fails the
								// whole search with the filter's label in the message.
								var custodian = custodians.FirstOrDefault(x => x.Id == savedSearchFilter.FilterId);
								if (custodian == null)
								{
									throw new InvalidSearchFilterException("Could not find custodian for this filter: " + savedSearchFilter.Label);
								}

								var custodianFilteredItems = EdaCase.InventoryItemModel.GetInventoryIDsForCustodian(custodian.Id);
								if (savedSearchFilter.IncludeFilterResults)
								{
									featureFilteredIDs.AddRange(custodianFilteredItems);
								}
								else
								{
									filteredOutIDs.AddRange(custodianFilteredItems);
								}
							}
						}
						break;
					case SavedSearchFilterType.FileFilter:
						if (savedSearch.IsFileFilterEnabled)
						{
							thereWasItemsToIncludeForThisFilter = allSavedSearchFilters.Any(x => x.FilterType == savedSearchFiltertype && x.IncludeFilterResults);

							foreach (var savedSearchFilter in allSavedSearchFilters.Where(x => x.FilterType == savedSearchFiltertype))
							{
								// File filters select the items whose inventory parent ID equals
								// the filter ID.
								var fileFilteredItems = EdaCase.InventoryItemModel.GetItemIdsWithInventoryPid(savedSearchFilter.FilterId);

								if (savedSearchFilter.IncludeFilterResults)
								{
									featureFilteredIDs.AddRange(fileFilteredItems);
								}
								else
								{
									filteredOutIDs.AddRange(fileFilteredItems);
								}
							}
						}
						break;
					case SavedSearchFilterType.FolderFilter:
						if (savedSearch.IsFolderFilterEnabled)
						{
							thereWasItemsToIncludeForThisFilter = allSavedSearchFilters.Any(x => x.FilterType == savedSearchFiltertype && x.IncludeFilterResults);

							foreach (var savedSearchFilter in allSavedSearchFilters.Where(x => x.FilterType == savedSearchFiltertype))
							{
								// for the folder ids, we should select them and any sub directories of this item
								var directory = EdaCase.DirectoryEntryModel.GetDirectoryEntry(savedSearchFilter.FilterId);
								// Takes every directory whose path falls under the chosen one, so
								// items in subfolders also match the filter.
								var directories = EdaCase.DirectoryEntryModel.GetDirectoryEntriesWithRootPath(directory.Path);

								List<int> folderFilteredItems = new System.Collections.Generic.List<int>();

								foreach (var dir in directories)
								{
									var items = EdaCase.InventoryItemModel.GetItemIdsinDirectory(dir.Id);
									folderFilteredItems.AddRange(items);
								}

								if (savedSearchFilter.IncludeFilterResults)
								{
									featureFilteredIDs.AddRange(folderFilteredItems);
								}
								else
								{
									filteredOutIDs.AddRange(folderFilteredItems);
								}
							}
						}
						break;
					case SavedSearchFilterType.ImportSessionFilter:
						if (savedSearch.IsImportSessionFilterEnabled)
						{
							thereWasItemsToIncludeForThisFilter = allSavedSearchFilters.Any(x => x.FilterType == savedSearchFiltertype && x.IncludeFilterResults);

							var importSessions = EdaCase.ImportSessionsModel.GetAllImportSessions();

							foreach (var savedSearchFilter in allSavedSearchFilters.Where(x => x.FilterType == savedSearchFiltertype))
							{
								var importSession = importSessions.FirstOrDefault(x => x.Id == savedSearchFilter.FilterId);
								if (importSession == null)
								{
									throw new InvalidSearchFilterException("Could not find import session for this filter: " + savedSearchFilter.Label);
								}

								var customerFilteredItems = EdaCase.InventoryItemModel.GetInventoryIDsForImportSession(importSession.Id);
								if (savedSearchFilter.IncludeFilterResults)
								{
									featureFilteredIDs.AddRange(customerFilteredItems);
								}
								else
								{
									filteredOutIDs.AddRange(customerFilteredItems);
								}
							}
						}
						break;
					case SavedSearchFilterType.ExportFilter:
						if (savedSearch.IsExportFilterEnabled)
						{
							thereWasItemsToIncludeForThisFilter = allSavedSearchFilters.Any(x => x.FilterType == savedSearchFiltertype && x.IncludeFilterResults);

							var exports = EdaCase.ExportModel.GetAllExports();

							foreach (var savedSearchFilter in allSavedSearchFilters.Where(x => x.FilterType == savedSearchFiltertype))
							{
								var export = exports.FirstOrDefault(x => x.ID == savedSearchFilter.FilterId);
								if (export == null)
								{
									throw new InvalidSearchFilterException("Could not find export for this filter: " + savedSearchFilter.Label);
								}

								var exportFilteredItems = EdaCase.ExportItemsModel.GetInventoryIdsForExport(export.ID, false);
								if (savedSearchFilter.IncludeFilterResults)
								{
									featureFilteredIDs.AddRange(exportFilteredItems);
								}
								else
								{
									filteredOutIDs.AddRange(exportFilteredItems);
								}
							}
						}
						break;
					case SavedSearchFilterType.OtherSearchFilter:
						if (savedSearch.IsOtherSearchFilterEnabled)
						{
							thereWasItemsToIncludeForThisFilter = allSavedSearchFilters.Any(x => x.FilterType == savedSearchFiltertype && x.IncludeFilterResults);

							var searchesForFilters = EdaCase.SavedSearches.GetAllSavedSearches();

							foreach (var savedSearchFilter in allSavedSearchFilters.Where(x => x.FilterType == savedSearchFiltertype))
							{
								var searchesForFilter = searchesForFilters.FirstOrDefault(x => x.ID == savedSearchFilter.FilterId);
								// The other search must already be Completed. Execute's batch loop
								// guarantees this by running filter searches in an earlier pass.
								if (searchesForFilter.Status != SavedSearchState.Completed)
								{
									throw new InvalidSearchFilterException("This search is dependent upon another search (" + searchesForFilter.ID + ") and that search is not in the completed search.");
								}

								var searchesForFilterInventoryIds = EdaCase.SavedSearches.GetItems(searchesForFilter);
								if (savedSearchFilter.IncludeFilterResults)
								{
									featureFilteredIDs.AddRange(searchesForFilterInventoryIds);
								}
								else
								{
									filteredOutIDs.AddRange(searchesForFilterInventoryIds);
								}
							}
						}
						break;
					case SavedSearchFilterType.TagFilter:
						if (savedSearch.IsTagsFilterEnabled)
						{
							thereWasItemsToIncludeForThisFilter = allSavedSearchFilters.Any(x => x.FilterType == savedSearchFiltertype && x.IncludeFilterResults);

							var tags = TaggingModel.GetAllTags();

							foreach (var savedSearchFilter in allSavedSearchFilters.Where(x => x.FilterType == savedSearchFiltertype))
							{
								var filterId = savedSearchFilter.FilterId;
								var tag = tags.FirstOrDefault(x => x.ID == filterId);
								// The untagged pseudo-ID is accepted without a matching tag and
								// resolves to all items that carry no tag.
								var isUntagged = UntaggedTagModelDecorator.IsUntagged(filterId);
								if (tag == null && !isUntagged)
								{
									throw new InvalidSearchFilterException("Could not find tag for this filter: " + savedSearchFilter.Label);
								}

								var tagFilteredInventoryItemIds = isUntagged ? TaggingModel.GetUntaggedInventoryItemIds() : TaggingModel.GetTaggedInventoryItemIds(tag);
								if (savedSearchFilter.IncludeFilterResults)
								{
									featureFilteredIDs.AddRange(tagFilteredInventoryItemIds);
								}
								else
								{
									filteredOutIDs.AddRange(tagFilteredInventoryItemIds);
								}
							}
						}
						break;
					case SavedSearchFilterType.SearchStartDate:
					case SavedSearchFilterType.SearchEndDate:
						// continue skips the narrowing step below, so date-type filter rows never
						// affect the item set.
						continue; //ignore these - its just for easily displaying search breakdowns.
					default:
						throw new InvalidSearchFilterException("Unsupported filter type: " + savedSearchFiltertype);
				}

				// Only filter if we found results
				if (thereWasItemsToIncludeForThisFilter)
				{
					// An include type that matched nothing would silently give zero results, so it
					// is reported as an error instead.
					if (featureFilteredIDs.Count == 0)
					{
						throw new InvalidSearchFilterException(@"No items were found for filter [" + savedSearchFiltertype + "].  This is either caused by a filter being set with no associated filters selected or all of the items included in this filter have been deleted.  As is, this search will return 0 results.");
					}

					// Get the filtered items as a proper HashSet
					var filteredItemsHash = new HashSet<int>(featureFilteredIDs.Distinct());

					// Check if the inventory item ID is in our filtered hash
					filteredItems = filteredItems.Where(x => filteredItemsHash.Contains(x.InventoryID)).ToArray();

					// An empty set after intersecting means two types' includes have no items in
					// common.
					if (filteredItems.Count == 0)
					{
						throw new InvalidSearchFilterException("At least two of the search filters for this search conflict making no documents searchable");
					}
				}
			}

			/* Filter out the removed items */
			if (filteredOutIDs.Any())
			{
				// Exclusions from all types are applied once, after every include has been
				// intersected.
				var itemsToRemove = new HashSet<int>(filteredOutIDs.Distinct());
				filteredItems = filteredItems.Where(x => !itemsToRemove.Contains(x.InventoryID)).ToArray();

				if (filteredItems.Count == 0)
				{
					throw new InvalidSearchFilterException("At least two of the search filters for this search conflict making no documents searchable");
				}
			}

			return filteredItems;
		}

		internal void ResolveSavedSearchFilterLabels(SavedSearch savedSearch)
		{
			ResolveSavedSearchFilterLabels(new[] { savedSearch });
		}

		/// <summary>
		/// Refreshes the stored Label of each filter from the current name of its custodian, file,
		/// folder, import session, export, search or tag. Filters for all given searches are loaded
		/// in one call, and each search's labels are written back after its loop.
		/// </summary>
		internal void ResolveSavedSearchFilterLabels(IEnumerable<SavedSearch> savedSearches)
		{
			Dictionary<int, string> custodians = null;
			Dictionary<int, string> fileFilters = null;
			Dictionary<int, string> folderNames = null;
			Dictionary<int, string> importSessions = null;
			Dictionary<int, string> exportNames = null;
			Dictionary<int, string> searchTerms = null;
			Dictionary<int, string> tagNames = null;

			var filtersForIds = EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearches(savedSearches.Select(x => x.ID));
			foreach (var savedSearch in savedSearches)
			{
				var filtersForSearch = filtersForIds.Where(x => x.SavedSearchId == savedSearch.ID);
				foreach (var searchFilter in filtersForSearch)
				{
					// Lookups are built lazily per filter type and reused for later searches. A
					// filter whose ID is missing from the lookup keeps its existing label.
					var filterIdsOfThisType = filtersForSearch.Where(x => x.FilterType == searchFilter.FilterType).Select(x => x.FilterId);

					switch (searchFilter.FilterType)
					{
						case SavedSearchFilterType.CustodianFilter:
							if (custodians == null)
							{
								custodians = EdaCase.CustodianModel.GetCustodiansByIds(filterIdsOfThisType).ToDictionary(x => x.Id, x => x.Name);
							}
							if (custodians.ContainsKey(searchFilter.FilterId))
							{
								searchFilter.Label = custodians[searchFilter.FilterId];
							}
							break;
						case SavedSearchFilterType.FileFilter:
							if (fileFilters == null)
							{
								fileFilters = EdaCase.InventoryItemModel.GetItemFileInfoForIds(filterIdsOfThisType).ToDictionary(k => k.InventoryId, v => v.Filename);
							}
							if (fileFilters.ContainsKey(searchFilter.FilterId))
							{
								searchFilter.Label = fileFilters[searchFilter.FilterId];
							}
							break;
						case SavedSearchFilterType.FolderFilter:
							if (folderNames == null)
							{
								// A folder label is the last path segment from DirectoryInfo.Name,
								// so a path ending in "\mail" becomes "mail".
								folderNames = EdaCase.DirectoryEntryModel.GetDirectoryEntries(filterIdsOfThisType).ToDictionary(x => x.Id, x => new DirectoryInfo(x.Path).Name);
							}
							if (folderNames.ContainsKey(searchFilter.FilterId))
							{
								searchFilter.Label = folderNames[searchFilter.FilterId];
							}
							break;
						case SavedSearchFilterType.ImportSessionFilter:
							if (importSessions == null)
							{
								importSessions = EdaCase.ImportSessionsModel.GetImportSessions(filterIdsOfThisType).ToDictionary(x => x.Id, x => x.Label);
							}
							if (importSessions.ContainsKey(searchFilter.FilterId))
							{
								searchFilter.Label = importSessions[searchFilter.FilterId];
							}
							break;
						case SavedSearchFilterType.ExportFilter:
							if (exportNames == null)
							{
								exportNames = EdaCase.ExportModel.GetExports(filterIdsOfThisType).ToDictionary(x => x.ID, x => x.Name);
							}
							if (exportNames.ContainsKey(searchFilter.FilterId))
							{
								searchFilter.Label = exportNames[searchFilter.FilterId];
							}
							break;
						case SavedSearchFilterType.OtherSearchFilter:
							if (searchTerms == null)
							{
								searchTerms = new Dictionary<int, string>();
								var startIndex = 0;
								IEnumerable<int> otherSearchIds;
								// Search terms are fetched 1000 IDs at a time. Count re-evaluates
								// the lazy chunk to advance startIndex.
								while ((otherSearchIds = filterIdsOfThisType.Skip(startIndex).Take(1000)).Any())
								{
									startIndex += otherSearchIds.Count();

									foreach (var result in EdaCase.SavedSearchModel.GetSearchTerms(otherSearchIds))
									{
										searchTerms.Add(result.Id, result.SearchTerm);
									}
								}
							}
							if (searchTerms.ContainsKey(searchFilter.FilterId))
							{
								searchFilter.Label = searchTerms[searchFilter.FilterId];
							}
							break;
						case SavedSearchFilterType.TagFilter:
							if (tagNames == null)
							{
								tagNames = EdaCase.TaggingModel.GetTags(filterIdsOfThisType).ToDictionary(x => x.ID, x => x.Name);
							}
							if (tagNames.ContainsKey(searchFilter.FilterId))
							{
								searchFilter.Label = tagNames[searchFilter.FilterId];
							}
							else if (UntaggedTagModelDecorator.IsUntagged(searchFilter.FilterId))
							{
								searchFilter.Label = UntaggedTagModelDecorator.UntaggedTagName;
							}
							break;
						default:
							// Any stored filter type without a case here, date types included,
							// throws and stops the label refresh for every search in the call.
							throw new Exception("Unknown SaveSearchFilterType specified: " + searchFilter.FilterType);
					}
				}

				EdaCase.SavedSearchFilterModel.UpdateFiltersLabel(filtersForSearch);
			}
		}

		/// <summary>
		/// This function returns the search directory entry that will act as a wrapper of the files and folders existing under
		/// the provided folder ID.  This can be saved as the search root for a search.  If the folder ID is -1, the default
		/// folder will be used.
		/// </summary>
		public SearchDirectoryEntry GetAvailableFilters_FilesAndFolders(int folderId)
		{
			// -1 selects the default folder. Any other ID must exist, or
			// DirectoryEntryNotFoundException is thrown.
			string folderPath = null;
			if (folderId != -1)
			{
				var dbDirectoryEntry = EdaCase.DirectoryEntryModel.GetDirectoryEntry(folderId);
				if (dbDirectoryEntry == null)
				{
					throw new DirectoryEntryNotFoundException("Case directory entry not found for Id: " + folderId);
				}
				folderPath = dbDirectoryEntry.Path;
			}

			return GetAvailableFilters_FilesAndFolders(folderPath);
		}

		/// <summary>
		/// This function returns the search directory entry that will act as a wrapper of the files and folders existing under
		/// the provided folder.  This can be saved as the search root for a search.  If no folder is proveded, the default
		/// folder will be used.
		/// </summary>
		public SearchDirectoryEntry GetAvailableFilters_FilesAndFolders(string folderPath = null)
		{
			// Null passes through and lets FileFolderFilter pick its default folder.
			var fileFolderFilter = new FileFolderFilter(EdaCase);
			return fileFolderFilter.GetFilesAndFolders(folderPath);
		}

		/// <summary>
		/// This function will return all the searches that are not eligible to be sued as a filter for this search.
		/// </summary>
		/// <param name="savedSearch"></param>
		/// <returns></returns>
		public int[] GetSearchesNotEligibleAsFilter(SavedSearch savedSearch)
		{
			// Collects the search itself, the searches it filters on and the searches that depend
			// on it. It then puts back the searches it already filters on directly, so current
			// selections stay selectable. For example, A filters on B and D filters on A: {A, B,
			// D} minus B gives {A, D}. The result is distinct and sorted.
			var allSearches = new List<SavedSearch>();

			allSearches.Add(savedSearch);
			var savedSearchDependancyHelper = new SavedSearchDependancyHelper(EdaCase, true);
			allSearches.AddRange(savedSearchDependancyHelper.GetAllSavedSearchFilters(savedSearch));
			allSearches.AddRange(savedSearchDependancyHelper.GetDependantSavedSearches(savedSearch));

			var filterIdsForSearch = EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(savedSearch.ID).Where(x => x.FilterType == SavedSearchFilterType.OtherSearchFilter);
			foreach (var searchFilter in filterIdsForSearch)
			{
				var search = savedSearchDependancyHelper.AllSavedSearches.FirstOrDefault(x => x.ID == searchFilter.FilterId);
				if (search != null)
					allSearches.Remove(search);
			}

			return allSearches.Select(x => x.ID).Distinct().OrderBy(x => x).ToArray();
		}

		/// <summary>
		/// Returns all filters from subsets of searches as decided by the search role parameter provided
		/// </summary>
		/// <param name="searchFilterBreakdownType"></param>
		/// <param name="searchIDs"></param>
		/// <param name="includeSearchNames"></param>
		/// <param name="includeFiltersWithoutSearches"></param>
		/// <returns></returns>
		public SearchFilterTypeBreakdown GetSearchFilterBreakdown(SavedSearchFilterBreakdownTypes searchFilterBreakdownType, int[] searchIDs, bool includeSearchNames = false, bool includeFiltersWithoutSearches = false)
		{
			var resultFilters = new List<SearchFilterBreakdownDetail>();
			int totalAvailable = 0;

			var resultBreakdown = new SearchFilterTypeBreakdown()
			{
				BreakdownFilterType = searchFilterBreakdownType,
				SearchIDs = searchIDs,
				SearchFilterBreakdownDetails = resultFilters.ToArray(),
				AvailableFiltersCount = totalAvailable
			};

			var allSearches = GetAllSavedSearches();
			// Unknown IDs are dropped. Contains on the int array is a linear scan per search.
			var searchesForBreakdown = allSearches.Where(s => searchIDs.Contains(s.ID)).ToArray();

			//only one selection per search type breakdown
			switch (searchFilterBreakdownType)
			{
				case SavedSearchFilterBreakdownTypes.Custodian:
				case SavedSearchFilterBreakdownTypes.ImportSession:
				case SavedSearchFilterBreakdownTypes.Tag:
				case SavedSearchFilterBreakdownTypes.OtherSearch:
				case SavedSearchFilterBreakdownTypes.Export:
					// The handlers for single-entity types all share one breakdown routine, and
					// the choice of type only changes the filter type, the searches kept and the
					// list of available filters.
					resultBreakdown = GetType1FilterBreakdown(searchesForBreakdown, searchFilterBreakdownType, searchIDs, includeSearchNames, includeFiltersWithoutSearches);
					break;
				case SavedSearchFilterBreakdownTypes.FolderFile:
					resultBreakdown = GetType2FilterBreakdown(searchesForBreakdown, searchFilterBreakdownType, searchIDs, includeSearchNames);
					break;
				case SavedSearchFilterBreakdownTypes.StartDate:
				case SavedSearchFilterBreakdownTypes.EndDate:
					resultBreakdown = GetType3FilterBreakdown(searchesForBreakdown, searchFilterBreakdownType, searchIDs, includeSearchNames);
					break;
				default:
					throw new Exception("Unknown SaveSearchFilterBreakdownType specified: " + searchFilterBreakdownType);
			}

			return resultBreakdown;
		}

		/// <summary>
		/// Returns the search filter breakdown for one selection per search. e.g. Custodian, Import Session, Other Search, Tag, Export
		/// </summary>
		/// <param name="searchesForBreakdown"></param>
		/// <param name="searchFilterBreakdownType"></param>
		/// <param name="searchIDs"></param>
		/// <param name="includeSearchNames"></param>
		/// <param name="includeFiltersWithoutSearches"></param>
		/// <returns></returns>
		private SearchFilterTypeBreakdown GetType1FilterBreakdown(SavedSearch[] searchesForBreakdown, SavedSearchFilterBreakdownTypes searchFilterBreakdownType, int[] searchIDs, bool includeSearchNames, bool includeFiltersWithoutSearches)
		{
			// Lists each filter used by the chosen searches, with the searches that include or
			// exclude it, plus every available filter when asked. A filter that is not among the
			// available ones is flagged as deleted and named by its stored label.
			var resultFilters = new List<SearchFilterBreakdownDetail>();
			int totalAvailable = 0;
			SavedSearchFilterType savedSearchFilterType;
			SearchFilterInfo[] availableFilters = new SearchFilterInfo[0];
			bool onlyOneSelectionPerSearch = false;

			var searchesWithFilter = new SavedSearch[0];
			var searchIDsWithFilter = new int[0];

			switch (searchFilterBreakdownType)
			{
				case SavedSearchFilterBreakdownTypes.Custodian:
					savedSearchFilterType = SavedSearchFilterType.CustodianFilter;
					searchesWithFilter = searchesForBreakdown
						.Where(s => s.IsCustodianFilterEnabled)
						.ToArray();

					availableFilters = EdaCase.CustodianModel.GetAllCustodiansInOrder().Select(x => new SearchFilterInfo { ID = x.Id, Name = x.Name }).ToArray();
					break;
				case SavedSearchFilterBreakdownTypes.ImportSession:
					savedSearchFilterType = SavedSearchFilterType.ImportSessionFilter;
					searchesWithFilter = searchesForBreakdown
						.Where(s => s.IsImportSessionFilterEnabled)
						.ToArray();

					availableFilters = EdaCase.ImportSessionsModel.GetAllImportSessions().Select(x => new SearchFilterInfo { ID = x.Id, Name = x.Label }).ToArray();
					break;
				case SavedSearchFilterBreakdownTypes.Export:
					savedSearchFilterType = SavedSearchFilterType.ExportFilter;
					searchesWithFilter = searchesForBreakdown
						.Where(s => s.IsExportFilterEnabled)
						.ToArray();

					availableFilters = EdaCase.ExportModel.GetAllExports().Select(x => new SearchFilterInfo { ID = x.ID, Name = x.Name }).ToArray();
					break;
				case SavedSearchFilterBreakdownTypes.OtherSearch:
					savedSearchFilterType = SavedSearchFilterType.OtherSearchFilter;
					searchesWithFilter = searchesForBreakdown
						.Where(s => s.IsOtherSearchFilterEnabled)
						.ToArray();

					availableFilters = EdaCase.SavedSearchModel.GetUndeletedSearchNames()
						.Select(x => new SearchFilterInfo { ID = x.Id, Name = (string.IsNullOrWhiteSpace(x.Name) ? x.SearchTerm : x.Name) }).ToArray();
					break;
				case SavedSearchFilterBreakdownTypes.Tag:
					savedSearchFilterType = SavedSearchFilterType.TagFilter;
					searchesWithFilter = searchesForBreakdown
						.Where(s => s.IsTagsFilterEnabled)
						.ToArray();

					availableFilters = TaggingModel.GetAllTags().Select(x => new SearchFilterInfo { ID = x.ID, Name = x.Name }).ToArray();
					break;
				default:
					throw new Exception("This method cannot handle the SaveSearchFilterBreakdownType specified: " + searchFilterBreakdownType);
			}

			searchIDsWithFilter = searchesWithFilter.Select(s => s.ID).ToArray();
			totalAvailable = availableFilters.Length;


			// Only searches with the matching filter flag enabled are queried for their filters.
			var searchFiltersForBreakdownTypeAndSearches = EdaCase.SavedSearchFilterModel.GetFiltersForSavedSearchIdsAndByType(savedSearchFilterType, searchIDsWithFilter);

			/* map we need  [FilterId, [SavedSearchID,IncludeFilterBool]]*/
			var filterIdAndSearchIDs = searchFiltersForBreakdownTypeAndSearches
				.Select(x => new { x.FilterId, x.SavedSearchId, x.IncludeFilterResults })
				.ToLookup(x => Tuple.Create(x.FilterId, x.IncludeFilterResults), x => x.SavedSearchId);

			var uniqueIDsForBreakdown = filterIdAndSearchIDs.Select(x => x.Key.Item1).Distinct();

			// With includeFiltersWithoutSearches, every available filter is listed, including ones
			// no chosen search uses, which get empty lists.
			foreach (var searchFilterID in (includeFiltersWithoutSearches ? availableFilters.Select(af => af.ID).Union(uniqueIDsForBreakdown) : uniqueIDsForBreakdown))
			{
				// A deleted ID can only come from the stored filters, because all available IDs
				// are present by definition. FirstOrDefault therefore always finds a stored row to
				// take the label from.
				var filterDeleted = !availableFilters.Any(af => af.ID == searchFilterID);

				// if the filter was deleted we cannot get it's name since we deleted the filter itself
				var searchFilterName = filterDeleted ?
					searchFiltersForBreakdownTypeAndSearches.FirstOrDefault(sf => sf.FilterId == searchFilterID).Label
					: availableFilters.FirstOrDefault(sf => sf.ID == searchFilterID).Name;

				var searchesWithInclude = filterIdAndSearchIDs[Tuple.Create(searchFilterID, true)];

				var searchDetailsWithFilterIncluded = searchesWithFilter
						.Where(s => searchesWithInclude.Contains(s.ID))
						.Select(s => new SearchFilterSearchDetail
						{
							ID = s.ID,
							DisplayName = (includeSearchNames ? (string.IsNullOrWhiteSpace(s.Name) ? s.SearchTerm : s.Name) : "")
						})
						.ToArray();

				var searchesWithExclude = filterIdAndSearchIDs[Tuple.Create(searchFilterID, false)];

				var searchDetailsWithFilterExcluded = searchesWithFilter.Where(s => searchesWithExclude.Contains(s.ID))
						.Select(s => new SearchFilterSearchDetail
						{
							ID = s.ID,
							DisplayName = (includeSearchNames ? (string.IsNullOrWhiteSpace(s.Name) ? s.SearchTerm : s.Name) : "")
						})
						.ToArray();

				var breakdownDetail = new SearchFilterBreakdownDetail()
				{
					FilterType = savedSearchFilterType,
					ID = searchFilterID,
					Name = searchFilterName,
					SearchesWithFilterIncluded = searchDetailsWithFilterIncluded,
					SearchesWithFilterExcluded = searchDetailsWithFilterExcluded,
					FilterDeleted = filterDeleted,
					ChoicesCount = searchIDs.Length
				};
				resultFilters.Add(breakdownDetail);
			}

			return new SearchFilterTypeBreakdown()
			{
				BreakdownFilterType = searchFilterBreakdownType,
				OnlyOneSelectionPerSearch = onlyOneSelectionPerSearch,
				SearchIDs = searchIDs,
				SearchFilterBreakdownDetails = resultFilters.ToArray(),
				AvailableFiltersCount = totalAvailable
			};
		}

		/// <summary>
		/// Returns the search filter breakdown for search types that can have one or many selections per search.  e.g. Folder and File
		/// </summary>
		/// <param name="searchesForBreakdown"></param>
		/// <param name="searchFilterBreakdownType"></param>
		/// <param name="searchIDs"></param>
		/// <param name="includeSearchNames"></param>
		/// <returns></returns>
		private SearchFilterTypeBreakdown GetType2FilterBreakdown(SavedSearch[] searchesForBreakdown, SavedSearchFilterBreakdownTypes searchFilterBreakdownType, int[] searchIDs, bool includeSearchNames)
		{
			// Folder and file filters are reported together: folder entries first, then file
			// entries, each named "...\" plus the stored label and listed as included.
			var resultFilters = new List<SearchFilterBreakdownDetail>();
			var totalAvailable = 0;
			var searchesWithFilter = new SavedSearch[0];
			var searchIDsWithFilter = new int[0];
			bool onlyOneSelectionPerSearch;

			string displayPrefix = @"...\";

			if (searchFilterBreakdownType == SavedSearchFilterBreakdownTypes.FolderFile)
			{
				searchesWithFilter = searchesForBreakdown
					.Where(s => s.IsFolderFilterEnabled || s.IsFileFilterEnabled)
					.ToArray();
				searchIDsWithFilter = searchesWithFilter.Select(s => s.ID).ToArray();

				// totalAvailable here is the number of requested search IDs, not a count of
				// folders or files.
				totalAvailable = searchIDs.Length;
				onlyOneSelectionPerSearch = true;
			}
			else
			{
				throw new Exception("This method cannot handle the SaveSearchFilterBreakdownType specified: " + searchFilterBreakdownType);
			}

			// Only searches with folder or file filtering enabled are considered, and folder rows
			// are fetched separately from file rows.
			var searchFiltersForSearchForBreakdown = EdaCase.SavedSearchFilterModel.GetFiltersForSavedSearchIdsAndByType(SavedSearchFilterType.FolderFilter, searchIDsWithFilter);
			var filterIdAndSearchIDsForFolder = searchFiltersForSearchForBreakdown.Select(x => new { x.FilterId, x.SavedSearchId }).ToLookup(x => x.FilterId, x => x.SavedSearchId);
			foreach (var searchFolderFilterID in filterIdAndSearchIDsForFolder.Select(l => l.Key))
			{
				var searchIDsToAdd = filterIdAndSearchIDsForFolder[searchFolderFilterID];
				var filterDeleted = false;
				var searchFilterName = (displayPrefix + searchFiltersForSearchForBreakdown.FirstOrDefault(sf => sf.FilterId == searchFolderFilterID).Label);
				var searchDetailsWithFilterIncluded = searchesWithFilter.Where(s => searchIDsToAdd.Contains(s.ID)).Select(s => new SearchFilterSearchDetail
				{
					ID = s.ID,
					DisplayName = (includeSearchNames ? (string.IsNullOrWhiteSpace(s.Name) ? s.SearchTerm : s.Name) : "")
				}).ToArray();

				var breakdownDetail = new SearchFilterBreakdownDetail()
				{
					FilterType = SavedSearchFilterType.FolderFilter,
					ID = searchFolderFilterID,
					Name = searchFilterName,
					SearchesWithFilterIncluded = searchDetailsWithFilterIncluded,
					SearchesWithFilterExcluded = new SearchFilterSearchDetail[0],
					FilterDeleted = filterDeleted,
					ChoicesCount = searchIDs.Length
				};
				resultFilters.Add(breakdownDetail);
			}

			// File rows get the same treatment as folders. FilterDeleted is always false in this
			// breakdown.
			var searchFiltersForSearchPlusIncludeForBreakdown = EdaCase.SavedSearchFilterModel.GetFiltersForSavedSearchIdsAndByType(SavedSearchFilterType.FileFilter, searchIDsWithFilter);
			var filterIdAndSearchIDsForFile = searchFiltersForSearchPlusIncludeForBreakdown.Select(x => new { x.FilterId, x.SavedSearchId }).ToLookup(x => x.FilterId, x => x.SavedSearchId);
			foreach (var searchFileFilterID in filterIdAndSearchIDsForFile.Select(l => l.Key))
			{
				var searchIDsToAdd = filterIdAndSearchIDsForFile[searchFileFilterID];
				var filterDeleted = false;
				var searchFilterName = (displayPrefix + searchFiltersForSearchPlusIncludeForBreakdown.FirstOrDefault(sf => sf.FilterId == searchFileFilterID).Label);
				var searchDetailsWithFilterIncluded = searchesWithFilter.Where(s => searchIDsToAdd.Contains(s.ID)).Select(s => new SearchFilterSearchDetail
				{
					ID = s.ID,
					DisplayName = (includeSearchNames ? (string.IsNullOrWhiteSpace(s.Name) ? s.SearchTerm : s.Name) : "")
				}).ToArray();

				var breakdownDetail = new SearchFilterBreakdownDetail()
				{
					FilterType = SavedSearchFilterType.FileFilter,
					ID = searchFileFilterID,
					Name = searchFilterName,
					SearchesWithFilterIncluded = searchDetailsWithFilterIncluded,
					SearchesWithFilterExcluded = new SearchFilterSearchDetail[0],
					FilterDeleted = filterDeleted,
					ChoicesCount = searchIDs.Length
				};
				resultFilters.Add(breakdownDetail);
			}


			return new SearchFilterTypeBreakdown()
			{
				BreakdownFilterType = searchFilterBreakdownType,
				OnlyOneSelectionPerSearch = onlyOneSelectionPerSearch,
				SearchIDs = searchIDs,
				SearchFilterBreakdownDetails = resultFilters.ToArray(),
				AvailableFiltersCount = totalAvailable
			};
		}

		/// <summary>
		/// Returns the search filter breakdown for search types that can have one or many selections per search.  e.g. Current text dates
		/// </summary>
		/// <param name="searchesForBreakdown"></param>
		/// <param name="searchFilterBreakdownType"></param>
		/// <param name="searchIDs"></param>
		/// <param name="includeSearchNames"></param>
		/// <returns></returns>
		private SearchFilterTypeBreakdown GetType3FilterBreakdown(SavedSearch[] searchesForBreakdown, SavedSearchFilterBreakdownTypes searchFilterBreakdownType, int[] searchIDs, bool includeSearchNames)
		{
			// Groups the chosen searches by start or end date, using the short date string in the
			// current culture. Each distinct date becomes one entry whose ID is a running counter
			// starting at 1, in the order the dates first appear.
			var resultFilters = new List<SearchFilterBreakdownDetail>();
			var totalAvailable = 0;
			var searchesWithFilter = new SavedSearch[0];
			int[] searchIDsWithFilter;
			SearchFilterInfo[] availableFilters;
			bool onlyOneSelectionPerSearch;
			SavedSearchFilterType savedSearchFilterType;

			/*
			 * Start Date and End Date fall into this group.  These filters are simply named by the date
			 * of the saved searches that use them.
			 */
			switch (searchFilterBreakdownType)
			{
				case SavedSearchFilterBreakdownTypes.StartDate:
					savedSearchFilterType = SavedSearchFilterType.SearchStartDate;
					searchesWithFilter = searchesForBreakdown
						.Where(s => s.StartDate != null)
						.ToArray();
					searchIDsWithFilter = searchesWithFilter.Select(s => s.ID).ToArray();

					totalAvailable = searchIDs.Length;
					onlyOneSelectionPerSearch = true;
					availableFilters = new SearchFilterInfo[0];
					// Searches with a null date were filtered out above, so every element has a
					// date. Searches on the same calendar day share one entry even when their
					// times differ.
					var searchFiltersForSearchByStartDate = searchesWithFilter
						.Select(x => (x.StartDate == null) ? null : new { Date = x.StartDate.Value.ToShortDateString(), SearchID = x.ID })
						.ToLookup(x => x.Date, x => x.SearchID);

					/* map   [Date, SavedSearchID]*/

					var counter = 0;
					foreach (var startDate in searchFiltersForSearchByStartDate.Select(l => l.Key))
					{
						counter++;
						var searchIDsToAdd = searchFiltersForSearchByStartDate[startDate];
						var filterDeleted = false;
						var searchFilterName = startDate;
						var searchDetailsWithFilterIncluded = searchesWithFilter.Where(s => searchIDsToAdd.Contains(s.ID)).Select(s => new SearchFilterSearchDetail
						{
							ID = s.ID,
							DisplayName = (includeSearchNames ? (string.IsNullOrWhiteSpace(s.Name) ? s.SearchTerm : s.Name) : "")
						}).ToArray();

						var breakdownDetail = new SearchFilterBreakdownDetail()
						{
							FilterType = savedSearchFilterType,
							ID = counter,
							Name = searchFilterName,
							SearchesWithFilterIncluded = searchDetailsWithFilterIncluded,
							SearchesWithFilterExcluded = new SearchFilterSearchDetail[0],
							FilterDeleted = filterDeleted,
							ChoicesCount = searchIDs.Length
						};
						resultFilters.Add(breakdownDetail);
					}

					break;
				case SavedSearchFilterBreakdownTypes.EndDate:
					savedSearchFilterType = SavedSearchFilterType.SearchEndDate;
					searchesWithFilter = searchesForBreakdown
						.Where(s => s.EndDate != null)
						.ToArray();
					searchIDsWithFilter = searchesWithFilter.Select(s => s.ID).ToArray();

					totalAvailable = searchIDs.Length;
					onlyOneSelectionPerSearch = true;
					availableFilters = new SearchFilterInfo[0];
					var searchFiltersForSearchByEndDate = searchesWithFilter
						.Select(x => (x.EndDate == null) ? null : new { Date = x.EndDate.Value.ToShortDateString(), SearchID = x.ID })
						.ToLookup(x => x.Date, x => x.SearchID);

					// Map [Date, SavedSearchID]

					counter = 0;
					foreach (var endDate in searchFiltersForSearchByEndDate.Select(l => l.Key))
					{
						counter++;
						var searchIDsToAdd = searchFiltersForSearchByEndDate[endDate];
						var filterDeleted = false;
						var searchFilterName = endDate;
						var searchDetailsWithFilterIncluded = searchesWithFilter.Where(s => searchIDsToAdd.Contains(s.ID)).Select(s => new SearchFilterSearchDetail
						{
							ID = s.ID,
							DisplayName = (includeSearchNames ? (string.IsNullOrWhiteSpace(s.Name) ? s.SearchTerm : s.Name) : "")
						}).ToArray();

						var breakdownDetail = new SearchFilterBreakdownDetail()
						{
							FilterType = savedSearchFilterType,
							ID = counter,
							Name = searchFilterName,
							SearchesWithFilterIncluded = searchDetailsWithFilterIncluded,
							SearchesWithFilterExcluded = new SearchFilterSearchDetail[0],
							FilterDeleted = filterDeleted,
							ChoicesCount = searchIDs.Length
						};
						resultFilters.Add(breakdownDetail);
					}
					break;
				default:
					throw new Exception("This method cannot handle the SaveSearchFilterBreakdownType specified: " + searchFilterBreakdownType);
			}

			// OnlyOneSelectionPerSearch is true for both date types, and the available count
			// equals the number of requested search IDs.
			return new SearchFilterTypeBreakdown()
			{
				BreakdownFilterType = searchFilterBreakdownType,
				OnlyOneSelectionPerSearch = onlyOneSelectionPerSearch,
				SearchIDs = searchIDs,
				SearchFilterBreakdownDetails = resultFilters.ToArray(),
				AvailableFiltersCount = totalAvailable
			};
		}
	}

}
