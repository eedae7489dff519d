/*
 * Tests repository classes against FakeCaseDatabase, which records each command with its text and
 * parameters plus each bulk copy, and returns queued result sets in order. A test queues the
 * tables a repository call should read, makes that call, then inspects the recorded SQL, parameter
 * values and bulk-copy rows. xUnit creates a new class instance per test, so Db starts empty every
 * time. Qex builds a new QueryExecutor over that same Db on each access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Tagging;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using IXVARO.EdaRepository.CaseRepos.Operations;
using IXVARO.EdaRepository.Management;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace IXVARO.EdaRepository.Tests
{
    public class RepositoryTests
    {
        private readonly FakeCaseDatabase Db = new FakeCaseDatabase();
        private QueryExecutor Qex => QueryStart.WithDatabase(Db);

        /// <summary>
        /// Single throws when the parameter is missing or present more than once, so a renamed
        /// parameter fails the test.
        /// </summary>
        private static object Param(Query q, string name) => q.Parameters.Single(p => p.ParameterName == name).Value;

        [Fact]
        public void Provider_hands_out_case_and_management_repositories_without_touching_the_server()
        {
            // The connector targets loopback and is never opened by these calls.
            var connector = new DbConnector("127.0.0.1", "EdaCase_1", "sa", "pw");
            var provider = new EdaDatabaseRepositoryProvider(connector);

            // The timeouts 30 and 60 set EdaCaseRepository.LongCommandTimeout, a static shared by
            // every case repository, to 60.
            var caseRepo = provider.GetCaseRepository(connector, 30, 60);
            // Custodians returns the same repository instance on each access.
            Assert.Same(caseRepo.Custodians, caseRepo.Custodians);
            Assert.NotNull(caseRepo.UnderlyingDb);
            Assert.Equal(60, EdaCaseRepository.LongCommandTimeout);
            // The overload without timeouts sets the static back to 7200, so a test that reads it
            // depends on the last call made.
            provider.GetCaseRepository(connector);
            Assert.Equal(7200, EdaCaseRepository.LongCommandTimeout);

            // Each call gives a new management repository.
            Assert.NotSame(provider.GetManagementRepository(), provider.GetManagementRepository());
            Assert.NotNull(EdaDatabaseRepositoryProvider.GetEdaSharedProperties(QueryStart.WithDatabase(connector)));
        }

        [Fact]
        public void Custodian_rows_map_into_custodians()
        {
            var table = FakeCaseDatabase.Table(("Id", typeof(int)), ("Name", typeof(string)), ("Description", typeof(string)),
                ("Creator", typeof(string)), ("Created", typeof(DateTime)), ("LastMod", typeof(DateTime)), ("Order", typeof(int)),
                ("UfdrPhoneNumbers", typeof(string)));
            table.Rows.Add(4, "Jane Roe", "mailbox", "admin", new DateTime(2021, 3, 1), new DateTime(2021, 3, 2), 2, "+1555");
            // One result set holding one table answers the single query.
            Db.Results.Enqueue(new[] { table });

            var custodian = new CustodianRepository(Qex).GetAllCustodians().Single();

            // Exactly one command is sent, and it reads the Custodians table.
            Assert.Contains("FROM [dbo].[Custodians]", Db.Commands.Single().Text);
            Assert.Equal((4, "Jane Roe", "mailbox", "admin", 2, "+1555"),
                (custodian.Id, custodian.Name, custodian.Description, custodian.Creator, custodian.Order, custodian.UfdrPhoneNumbers));
            Assert.Equal(new DateTime(2021, 3, 2), custodian.LastMod);
        }

        [Fact]
        public void Adding_a_processing_session_stores_the_workflow_name_and_cuts_long_descriptions()
        {
            var row = FakeCaseDatabase.Table(("Id", typeof(int)), ("Created", typeof(DateTime)), ("Description", typeof(string)),
                ("SessionType", typeof(string)), ("SessionState", typeof(string)), ("LastUpdated", typeof(DateTime)));
            row.Rows.Add(7, new DateTime(2020, 1, 2), "d", "ImportAndAnalyze", "InProcess", new DateTime(2020, 1, 2));
            Db.Results.Enqueue(new[] { row });

            // The description is 250 characters long.
            var session = new ProcessingSessionRepository(Qex)
                .AddSession(DefinedWorkflowType.ImportAndAnalyze, new string('x', 250), ProcessingSessionState.InProcess);

            var q = Db.Commands.Single();
            Assert.Equal("ImportAndAnalyze", Param(q, "@SessionType"));
            Assert.Equal("InProcess", Param(q, "@SessionState"));
            // A description over the limit is cut to 197 characters plus "...", 200 in all.
            Assert.Equal(new string('x', 197) + "...", Param(q, "@Description"));
            Assert.Equal(ProcessingSessionState.InProcess, session.SessionState);
            // The tag name joins id 7, the workflow type and the created date as yyyy-MM-dd.
            Assert.Equal("ProcSess_7_ImportAndAnalyze_2020-01-02", session.TagName);
        }

        [Fact]
        public void Tagging_items_counts_valid_and_new_ids_and_bulk_copies_one_audit_per_newly_tagged_item()
        {
            // The scalar 2 is the count of valid ids, and the table lists ids 1 and 3 as newly
            // tagged; both results answer one command.
            var count = FakeCaseDatabase.Scalar(2);
            var tagged = FakeCaseDatabase.Table(("InventoryItemID", typeof(int)));
            tagged.Rows.Add(1);
            tagged.Rows.Add(3);
            Db.Results.Enqueue(new[] { count, tagged });
            var audit = new AuditRepository(Qex);
            var tags = new TagRepository(Qex, audit);

            var result = tags.AddTagToInventoryItems(new List<int> { 1, 2, 3 }, new Tag("Hot") { ID = 5 });

            // Ids 1, 2 and 3 give total 3, valid 2, newly tagged 2, already tagged 0, and invalid
            // 3 - 2 = 1.
            Assert.Equal((3, 2, 2, 0, 1), (result.TotalNumberOfIds, result.NumberOfValidIds, result.NumberOfNewlyTaggedIds,
                result.NumberOfAlreadyTaggedIds, result.NumberOfInvalidIds));
            Assert.Equal(5, Param(Db.Commands.Single(), "@tagId"));
            // One Audits row per newly tagged item is bulk copied.
            var bulk = Db.BulkCopies.Single();
            Assert.Equal("Audits", bulk.Table);
            // Column 5 of an audit row holds the inventory item id.
            Assert.Equal(new[] { 1, 3 }, bulk.Rows.Select(r => (int)r[5]));
            var first = bulk.Rows[0];
            Assert.Equal("InventoryItemTaggedAdd", first[3]);
            Assert.Equal("InventoryItem", first[4]);
            // Columns 7 and 8 hold the tag id as text and the tag name.
            Assert.Equal("5", first[7]);
            Assert.Equal("Hot", first[8]);
            // The timestamp in column 1 is UTC and taken at the time of the call.
            Assert.True(DateTime.UtcNow - (DateTime)first[1] < TimeSpan.FromMinutes(1));

            // The queue is emptied once saved, so the next save sends nothing twice.
            audit.SaveAll();
            // A second SaveAll sends a bulk copy with no rows.
            Assert.Empty(Db.BulkCopies[1].Rows);

            // No ids: no query; a negative tag id is refused.
            var none = tags.AddTagToInventoryItems(new List<int>(), new Tag("Hot") { ID = 5 });
            Assert.Equal(0, none.TotalNumberOfIds);
            // The empty call sent no command, so only the first call's command is recorded.
            Assert.Single(Db.Commands);
            Assert.Throws<InvalidTagException>(() => tags.AddTagToInventoryItems(new List<int> { 1 }, new Tag("Bad") { ID = -1 }));
        }

        [Fact]
        public void Filter_statistics_pick_the_sql_for_each_filter_type()
        {
            var filters = new FiltersRepository(Qex);

            // The file type filter uses the common statistics SQL, joined on the item's FileType
            // and naming its own count column.
            filters.UpdateFilterStatistics(FilterValues.FileTypeFilter);
            var common = Db.Commands.Last();
            Assert.Contains("WHERE II.FileType = DEF.ValueID", common.Text);
            Assert.Contains("DEF.FilterType = 'FileTypeFilter'", common.Text);
            Assert.Contains("FileTypeFilter_ItemsIncludedCount", common.Text);

            filters.UpdateFilterStatistics(FilterValues.DateRangeFilter);
            // The date range filter uses its own SQL, which counts only definitions that include
            // items.
            Assert.Contains("DEF.[FilterType] = 'DateRangeFilter' AND DEF.IncludeItems=1", Db.Commands.Last().Text);
        }

        [Fact]
        public void Export_items_go_to_bulk_copy_through_the_custom_data_reader_by_mapped_name()
        {
            // Fields left unset keep their defaults in the row below.
            var item = new ExportItem { ExportID = 3, InventoryItemID = 44, FileUri = "f://a", ExpandedCountExpected = 2, ExportNumber = "EX0001", Ordinal = 1 };

            new ExportItemsRepository(Qex).AddExportItems(new List<ExportItem> { item });

            var bulk = Db.BulkCopies.Single();
            Assert.Equal("[dbo].[ExportItems]", bulk.Table);
            // Ten column mappings are sent by name.
            Assert.Equal(10, bulk.Mappings.Count);
            // Unset booleans and integers are sent as false and 0, and the unset string as DBNull.
            Assert.Equal(new object[] { 3, 44, false, "f://a", 2, 0, 0, "EX0001", DBNull.Value, 1 }, bulk.Rows.Single());
        }

        [Fact]
        public void Paged_export_items_count_once_and_page_with_offset_parameters()
        {
            // The count query answers 95; nothing is queued for the page query, so it returns no
            // rows.
            Db.Results.Enqueue(new[] { FakeCaseDatabase.Scalar(95) });
            // The count runs at once; the page delegate sends its own query only when called.
            var (total, page) = new InventoryItemRepository(Qex).GetPagedItemsByExport(7, pending: true);

            Assert.Equal(95, total);
            // pending: true keeps items not yet exported and without errors.
            Assert.Contains("e.[IsExported] = 0 AND e.[ErrorCount] = 0", Db.Commands[0].Text);

            // Page 3 of 20 rows starts at (3 - 1) * 20 = 40, so pages are numbered from 1.
            var items = page(3, 20);
            var q = Db.Commands[1];
            Assert.Empty(items);
            // The page query repeats the pending filter of the count query.
            Assert.Contains("e.[IsExported] = 0 AND e.[ErrorCount] = 0", q.Text);
            Assert.Contains("OFFSET @startingIndex ROWS", q.Text);
            Assert.Equal((7, 40, 20), ((int)Param(q, "@exportId"), (int)Param(q, "@startingIndex"), (int)Param(q, "@countOfRows")));
        }

        [Fact]
        public void Export_related_jobs_match_the_work_type_name_in_config()
        {
            new JobsRepository(Qex).GetAllExportRelatedJobs(9);

            // The jobs are found by config text and work type name, with the export id sent as a
            // parameter.
            var q = Db.Commands.Single();
            Assert.Contains("[Config] = 'ExportRelated'", q.Text);
            Assert.Contains("'GenerateExportRelatedItem'", q.Text);
            Assert.Equal(9, Param(q, "@exportId"));
        }

        [Fact]
        public void Management_agent_count_sends_the_case_list_as_a_table_parameter()
        {
            var agents = new EdaAgentRepository(Qex);
            // An empty case list returns 0 without sending a query.
            Assert.Equal(0, agents.GetCountOfAgents(new string[0]));
            Assert.Empty(Db.Commands);

            Db.Results.Enqueue(new[] { FakeCaseDatabase.Scalar(4) });
            Assert.Equal(4, agents.GetCountOfAgents(new[] { "c1", "c2" }));
            // Both case uuids go in one table-valued parameter.
            Assert.Contains(Db.Commands.Single().Parameters, p => p.ParameterName == "@caseUuids");
        }

        [Fact]
        public void Adding_languages_clears_items_with_empty_lists_and_splits_more_than_a_thousand_rows()
        {
            var languages = new InventoryItemLanguageRepository(Qex);

            // Items whose lists are all empty: their old rows are deleted and no INSERT is sent.
            languages.AddLanguages(new Dictionary<int, List<int>> { { 7, new List<int>() }, { 8, new List<int>() } });
            Assert.Contains("DELETE FROM [dbo].[InventoryItemLanguages]", Db.Commands[0].Text);
            Assert.DoesNotContain("VALUES", Db.Commands[0].Text);

            // 1001 pairs: one VALUES list may hold at most 1000 rows.
            languages.AddLanguages(new Dictionary<int, List<int>> { { 9, Enumerable.Range(1, 1001).ToList() } });
            // Splitting on "INSERT INTO" separates the statements; the first piece comes before
            // any insert and is skipped.
            var inserts = Db.Commands[1].Text.Split(new[] { "INSERT INTO" }, StringSplitOptions.None).Skip(1).ToList();
            // Splitting a VALUES list on "), (" counts its rows: 1000 in the first statement, 1 in
            // the second.
            Assert.Equal(new[] { 1000, 1 }, inserts.Select(i => i.Split(new[] { "), (" }, StringSplitOptions.None).Length));
        }

        [Fact]
        public void Date_range_filter_pages_send_the_dates_in_a_culture_independent_form()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German culture writes dates as day.month.year, so a culture-bound format would show
            // up in the parameters.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                new FiltersRepository(Qex).GetPagedDateRangeFilterItems(new DateTime(2020, 1, 2), new DateTime(2020, 3, 4, 23, 59, 0), 1, 10);
            }
            finally
            {
                // The culture is restored even when the call throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            var q = Db.Commands.Single();
            // Both dates are sent as ISO 8601 text with the seconds, whatever the thread culture.
            Assert.Equal(("2020-01-02T00:00:00", "2020-03-04T23:59:00"), ((string)Param(q, "@startDate"), (string)Param(q, "@endDate")));
        }

        [Fact]
        public void Indexer_item_for_a_deleted_inventory_row_keeps_its_inventory_id()
        {
            var table = FakeCaseDatabase.Table(("InventoryId", typeof(int)), ("CustodianID", typeof(int)));
            // The custodian column is null, as it is for an item whose inventory row no longer
            // exists.
            table.Rows.Add(42, DBNull.Value);
            Db.Results.Enqueue(new[] { table });

            var item = new IndexerQueueItemRepository(Qex).GetItemDataToBeIndexed(3, 0, 5, 10).Single();

            // A row with missing data is flagged rather than dropped, and the flagged item keeps
            // id 42.
            Assert.True(item.HasDataError);
            Assert.Equal(42, item.InventoryId);
        }

        [Fact]
        public void Service_client_log_query_filters_by_date_and_sends_valid_count_and_page_sql()
        {
            var (total, page) = new EdaServiceClientLogRepository(Qex)
                .GetLogEntriesQuery(new DateTime(2021, 1, 1), new DateTime(2021, 2, 1), null, null);
            // Page 2 of 20 rows starts at (2 - 1) * 20 = 20.
            page(2, 20);

            foreach (var q in Db.Commands)
            {
                Assert.Contains("WHERE escl.[Created] >= @startDate AND escl.[Created] <= @endDate", q.Text);
                // Balanced parentheses show that the date filter was joined into the query text
                // without breaking it.
                Assert.Equal(q.Text.Count(c => c == '('), q.Text.Count(c => c == ')'));
            }
            // The count query has no ORDER BY.
            Assert.DoesNotContain("ORDER BY", Db.Commands[0].Text);
            Assert.Equal((20, 20), ((int)Param(Db.Commands[1], "@startingIndex"), (int)Param(Db.Commands[1], "@countOfRows")));
        }

        [Fact]
        public void Queued_ixvaro_documents_send_each_ixvaro_id_together_with_its_eda_id()
        {
            // The scalar 2 is the number of documents the insert reports as queued.
            Db.Results.Enqueue(new[] { FakeCaseDatabase.Scalar(2) });

            var queued = new DocumentDeleteQueueItemRepository(Qex).EnqueueIxvaroDocuments(
                new[] { new IxvaroDocumentIdentifier { IxvaroId = 5, EdaId = 70 }, new IxvaroDocumentIdentifier { IxvaroId = 6 } }, "ann", 4);

            var q = Db.Commands.Single();
            Assert.Equal(2, queued);
            Assert.DoesNotContain("ROW_NUMBER", q.Text);
            // Each row joins the IXVARO id and the EDA id with a comma; a missing EdaId is sent as
            // -1.
            Assert.Equal(new[] { "5,70", "6,-1" }, ((DataTable)Param(q, "@IxvaroEdaIds")).Rows.Cast<DataRow>().Select(r => (string)r["Value"]));
        }

        [Fact]
        public void Extracted_file_stream_reads_the_binary_column_in_chunks_and_owns_the_reader()
        {
            var table = FakeCaseDatabase.Table(("FileData", typeof(byte[])));
            // 10000 bytes whose values wrap modulo 256 make a misplaced or lost chunk visible.
            var bytes = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            table.Rows.Add(bytes);
            // The reader is moved onto its only row before the stream reads column 0.
            var reader = table.CreateDataReader();
            Assert.True(reader.Read());

            var copy = new MemoryStream();
            using (var stream = new SqlReaderStream(reader, 0))
            {
                // CopyTo asks for at most 4096 bytes per read, so the 10000 bytes arrive over at
                // least three reads: 4096, 4096 and 1808.
                stream.CopyTo(copy, 4096);
            }

            Assert.Equal(bytes, copy.ToArray());
            // Disposing the stream also closes the reader it was given.
            Assert.True(reader.IsClosed);
        }
    }
}
