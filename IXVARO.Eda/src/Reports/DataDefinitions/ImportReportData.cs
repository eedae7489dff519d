/*
 * Builds the import report's DataSet by querying the case database's Sources and InventoryItems
 * tables and reading the case's custodian, session and filter models, then shaping the results
 * into up to six named DataTables. GetData first fills the session-label and custodian-name
 * dictionaries, and the table builders index those dictionaries to label rows, so the builders
 * depend on GetData having run first. The public Show/Include flags decide which tables are built.
 * The selection lists and filter flags become comma-joined id strings that are spliced into the
 * SQL. The session and custodian tables match per-pair statistics from several queries in memory
 * and add total rows marked with id 0 and the " All" label.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using IXVARO.EdaData.Import;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Reports.DataDefinitions
{
    using static VELMELIA.GenUtils.Sql.QueryStart;

    /// <summary>
    /// A report whose behaviour is set through its public fields before GetData is called; every
    /// query runs against the database of the case passed to the constructor.
    /// </summary>
    public class ImportReportData : Report
    {
        #region Constants

        /// <summary>
        /// Id written into the id columns of aggregate rows that span several custodians; the
        /// session and file-type tables also reuse it for the session id column of such rows.
        /// </summary>
        private const int GenericCustodianId = 0;
        /// <summary>
        /// Label paired with GenericCustodianId on aggregate rows; the leading space is part of the
        /// stored value.
        /// </summary>
        private const string GenericCustodianName = " All";

        /// <summary>
        /// Session id written on the grand-total rows of the session and custodian tables and on
        /// the per-file-type total rows of the session file-type table.
        /// </summary>
        private const int GenericSessionId = 0;
        /// <summary>
        /// Label paired with GenericSessionId on those total rows.
        /// </summary>
        private const string GenericSessionName = " All";

        #endregion

        #region Fields

        /// <summary>
        /// Custodian id to name map, rebuilt by GetData; the builders use the indexer, so any
        /// custodian id a query returns must be a key here or a KeyNotFoundException is thrown.
        /// </summary>
        private Dictionary<int, string> CustodianNames;
        /// <summary>
        /// Session id to label map, rebuilt by GetData with an extra entry for id 0; builders index
        /// it with session ids from query results, which must be present.
        /// </summary>
        private Dictionary<int, string> ImportSessionLabels;

        /// <summary>
        /// Query executor bound to the case database in the constructor; every SQL statement in
        /// this class runs through it.
        /// </summary>
        private readonly VELMELIA.GenUtils.Sql.QueryExecutor Qex;

        public FileSizeUnitsForReporting FileSizeUnits = FileSizeUnitsForReporting.Gigabytes;

        /// <summary>
        /// When true and SelectedCustodians has entries, the custodian queries are limited to those
        /// ids; otherwise the ids of every custodian in the case model are used.
        /// </summary>
        public bool FilterByCustodian;
        /// <summary>
        /// When true and SelectedSessions has at least one entry, the session queries are limited
        /// to those ids; otherwise all import sessions in the model are used.
        /// </summary>
        public bool FilterBySession;
        /// <summary>
        /// Gates the per-custodian file-type table; it has an effect only while
        /// ShowCustodianSection is also true.
        /// </summary>
        public bool IncludeCustodianFileTypeSummary = true;
        public bool IncludeCustodianSummary = true;
        /// <summary>
        /// Controls whether the session table shows the real custodian of each session/custodian
        /// row and adds per-session subtotal rows; the session file-type table also uses it to add
        /// per-session totals across custodians.
        /// </summary>
        public bool IncludeSessionCustodianSummary = true;
        /// <summary>
        /// Gates the per-session file-type table; it has an effect only while ShowSessionSection is
        /// also true.
        /// </summary>
        public bool IncludeSessionFileTypeSummary = true;

        /// <summary>
        /// Read by GetSelectedCustodians only while FilterByCustodian is set; an empty list falls
        /// back to every custodian.
        /// </summary>
        public List<Custodian> SelectedCustodians = new List<Custodian>();
        /// <summary>
        /// Must not be null, since GetSelectedSessions reads its Count before it checks
        /// FilterBySession.
        /// </summary>
        public List<ImportSession> SelectedSessions = new List<ImportSession>();

        /// <summary>
        /// Gates the custodian table and, together with IncludeCustodianFileTypeSummary, the
        /// custodian file-type table.
        /// </summary>
        public bool ShowCustodianSection = true;
        /// <summary>
        /// Gates the session table and, together with IncludeSessionFileTypeSummary, the session
        /// file-type table.
        /// </summary>
        public bool ShowSessionSection = true;

        /// <summary>
        /// Gates both the overall summary table and the case-wide file-type summary table.
        /// </summary>
        public bool ShowSummarySection = true;

        /// <summary>
        /// Turns numeric file-type codes into descriptions for the summary and per-session
        /// file-type tables; the per-custodian file-type table creates its own provider.
        /// </summary>
        private IFileIdentificationProvider provider = FileIdentificationFactory.CreateFileIdentificationProvider();

        #endregion

        #region Constructors

        /// <summary>
        /// parentCase must be non-null, because its UnderlyingDb is read here; the same case
        /// supplies the models that GetData and the builders read later.
        /// </summary>
        public ImportReportData(IEdaCase parentCase)
        {
            // WithDatabase comes from the static import of QueryStart and yields the executor that
            // later builds each query with ReturnsCollection and WithText.
            Qex = WithDatabase(parentCase.UnderlyingDb);

            ReportID = ReportIDs.ImportReport;
            Name = "Import Report";
            Description =
                "Summarizes items imported into the current case grouped by session, by custodian, or both.";

            Category = ReportCategories.Filters;
            Icon = ReportIconNames.filters;
            IsFooterVisible = false;
            ParentCase = parentCase;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Produces a comma-joined id list for a SQL IN clause; for custodians 3 and 7 it yields
        /// "3, 7". If no custodians are found it returns an empty string, which the query methods
        /// treat as "add no id condition".
        /// </summary>
        private string GetSelectedCustodians
        {
            get
            {
                IEnumerable<Custodian> custodians;
                // IsNullOrEmpty is the GenUtils extension, so a null SelectedCustodians also falls
                // through to the full custodian list.
                if (FilterByCustodian && !SelectedCustodians.IsNullOrEmpty())
                    custodians = SelectedCustodians;
                else
                    custodians = ParentCase.CustodianModel.GetAllCustodians();

                // The same emptiness check guards the model's result, so a null or empty custodian
                // list yields an empty string rather than an exception.
                if (!custodians.IsNullOrEmpty())
                    return string.Join(", ", custodians.Select(x => x.Id));
                return string.Empty;
            }
        }

        /// <summary>
        /// Same shape as GetSelectedCustodians, for import sessions: sessions 1, 2 and 5 become "1,
        /// 2, 5". A null model result leaves the empty string, and so does an empty collection,
        /// because string.Join over no items returns "".
        /// </summary>
        private string GetSelectedSessions
        {
            get
            {
                var sessionList = string.Empty;

                ICollection<ImportSession> sessions;
                if (FilterBySession && SelectedSessions.Count > 0)
                    sessions = SelectedSessions;
                else
                    sessions = ParentCase.ImportSessionsModel.GetAllImportSessions();

                if (sessions != null)
                    sessionList = string.Join(", ", sessions.Select(x => x.Id));
                return sessionList;
            }
        }

        #endregion

        #region Public member methods

        /// <summary>
        /// Refreshes the two lookup dictionaries, then builds the tables that the flags request;
        /// the builders must run after the refresh because they index CustodianNames and
        /// ImportSessionLabels.
        /// </summary>
        public override DataSet GetData()
        {
            // ToDictionary throws ArgumentException if two sessions share an Id.
            ImportSessionLabels = ParentCase.ImportSessionsModel.GetAllImportSessions()
                .ToDictionary(x => x.Id, x => x.Label);
            // Gives rows whose ImportSessionId is 0 a label; Add throws if a real session already
            // uses Id 0.
            ImportSessionLabels.Add(0, "<No Session Name>");

            // Rebuilt on every call, so names added to the case since the last run are picked up;
            // duplicate custodian ids would throw here.
            CustodianNames = ParentCase.CustodianModel.GetAllCustodians()
                .ToDictionary(x => x.Id, x => x.Name);

            //Get the tables
            DataTable summaryTable = null;
            DataTable fileTypeTable = null;
            DataTable sessionTable = null;
            DataTable sessionFileTypeTable = null;
            DataTable custodianTable = null;
            DataTable custodianFileTypeTable = null;

            // The summary table and the file-type summary table share one flag, so they are built
            // together or not at all.
            if (ShowSummarySection)
                summaryTable = GetSummaryTable();
            if (ShowSummarySection)
                fileTypeTable = GetFileTypeSummaryTable();

            if (ShowSessionSection)
                sessionTable = GetSessionTable();
            if (ShowSessionSection && IncludeSessionFileTypeSummary)
                sessionFileTypeTable = GetFileTypePerSessionTable();

            if (ShowCustodianSection)
                custodianTable = GetCustodianTable();
            if (ShowCustodianSection && IncludeCustodianFileTypeSummary)
                custodianFileTypeTable = GetFileTypePerCustodianTable();

            // Tables are added in a fixed order: summary, file-type summary, session, session file
            // types, custodian, custodian file types. Tables that were not built are skipped, so
            // later tables shift forward.
            var dataSet = new DataSet();

            if (summaryTable != null)
                dataSet.Tables.Add(summaryTable);
            if (fileTypeTable != null)
                dataSet.Tables.Add(fileTypeTable);
            if (sessionTable != null)
                dataSet.Tables.Add(sessionTable);
            if (sessionFileTypeTable != null)
                dataSet.Tables.Add(sessionFileTypeTable);
            if (custodianTable != null)
                dataSet.Tables.Add(custodianTable);
            if (custodianFileTypeTable != null)
                dataSet.Tables.Add(custodianFileTypeTable);

            return dataSet;
        }

        #endregion

        #region Private member methods

        /// <summary>
        /// Returns a GROUP BY and ORDER BY tail that use the same column order, with extraFields
        /// appended to both. Session with no extra fields gives " Group by Sources.ImportSessionId,
        /// CustodianId Order by Sources.ImportSessionId, CustodianId ". The grouped columns must
        /// match the non-aggregated columns that the caller selects.
        /// </summary>
        private string AppendGrouping( PivotReportBy groupBy, string extraFields = null )
        {
            var groupingCriteria = string.Empty;
            switch (groupBy)
            {
                // Session orders by session first so that rows of a session are adjacent;
                // Custodian reverses the order so that rows of a custodian are adjacent.
                case PivotReportBy.Session:
                    groupingCriteria = " Group by Sources.ImportSessionId, CustodianId" + (extraFields != null ? ", " + extraFields : " ") + 
                                       "Order by Sources.ImportSessionId, CustodianId" + (extraFields != null ? ", " + extraFields : " ");
                    break;
                case PivotReportBy.Custodian:
                    groupingCriteria = " Group by CustodianId, Sources.ImportSessionId" + (extraFields != null ? ", " + extraFields : " ") + 
                                       "Order by CustodianId, Sources.ImportSessionId" + (extraFields != null ? ", " + extraFields : "");
                    break;
                // SessionOnly drops CustodianId from the grouping, which aggregates each session
                // across all its custodians.
                case PivotReportBy.SessionOnly:
                    groupingCriteria = " Group by Sources.ImportSessionId" + (extraFields != null ? ", " + extraFields : " ") + 
                                       "Order by Sources.ImportSessionId" + (extraFields != null ? ", " + extraFields : "");
                    break;
                // The FileTypeAnd values get no tail here; GetFileTypeItems writes their grouping
                // itself.
                default:
                    groupingCriteria = "";
                    break;
            }
            return groupingCriteria;
        }

        /// <summary>
        /// Case-wide per-file-type count and total size with no session or custodian limit; it
        /// feeds the file-type summary table.
        /// </summary>
        private IList<FileTypeItem> GetAllFileTypeItems()
        {
            // Reads the aliased columns by name through the GenUtils reader extensions, so the
            // aliases in the SQL below must keep these names.
            FileTypeItem ParseFileTypeItem(System.Data.Common.DbDataReader r) => new FileTypeItem
            {
                FileType = r.GetInt32("FileType"),
                ItemCount = r.GetInt32("ItemCount"),
                ItemSize = r.GetInt64("ItemSize"),
            };

            // The ignored container file types come from the case's filter settings and are
            // excluded from the counts through the NOT IN list.
            var ignoredContainerFileTypeIds = string.Join(", ", ParentCase.FiltersModel.Filters.IgnoredContainerFileTypes);

            // Counts InventoryItems rows whose FamilyPid is the Id of some filterable item, so
            // items are counted through filterable family parents; the inner join keeps only items
            // with a matching Sources row.
            var sql = $@"Select InventoryItems.[FileType], Count(1) as ItemCount, Sum(ISNull(InventoryItems.[Size],0)) as ItemSize
            FROM InventoryItems
            Inner Join [Sources] on Sources.[Id] = InventoryItems.SourceId
            Where FamilyPid in (Select a.Id From InventoryItems as a Where a.IsFilterable > 0) 
            And InventoryItems.[FileType] NOT IN ({ignoredContainerFileTypeIds}) ";

            // One output row per file type, in ascending file-type order.
            sql += @"Group by InventoryItems.[FileType]
            Order by InventoryItems.[FileType]";

            return Qex.ReturnsCollection(ParseFileTypeItem)
                      .WithText(sql)
                      .Execute();
        }

        /// <summary>
        /// Builds one row per custodian/session pair from the inventory statistics, fills the other
        /// columns from the expanded and filter statistics of the same pair, then adds a grand
        /// total and, when nothing was found, a placeholder row.
        /// </summary>
        private DataTable GetCustodianTable()
        {
            var custodianTable = new DataTable("tblCustodian");
            custodianTable.Columns.Add("SessionId", typeof(long));
            custodianTable.Columns.Add("SessionLabel", typeof(string));
            custodianTable.Columns.Add("CustodianId", typeof(long));
            custodianTable.Columns.Add("CustodianLabel", typeof(string));
            custodianTable.Columns.Add("TotalDocumentsInventoried", typeof(long));
            custodianTable.Columns.Add("TotalDocumentsInventoriedSize", typeof(long));
            custodianTable.Columns.Add("TotalDocumentsTopLevel", typeof(long));
            custodianTable.Columns.Add("TotalDocumentsTopLevelSize", typeof(long));
            custodianTable.Columns.Add("TotalExpandedCount", typeof(long));
            custodianTable.Columns.Add("DuplicateCount", typeof(long));
            custodianTable.Columns.Add("DuplicateFamilyCount", typeof(long));
            custodianTable.Columns.Add("DuplicateSize", typeof(long));
            custodianTable.Columns.Add("NistCount", typeof(long));
            custodianTable.Columns.Add("NistFamilyCount", typeof(long));
            custodianTable.Columns.Add("NistSize", typeof(long));
            custodianTable.Columns.Add("CustomFileHashCount", typeof(long));
            custodianTable.Columns.Add("CustomFileHashFamilyCount", typeof(long));
            custodianTable.Columns.Add("CustomFileHashSize", typeof(long));

            // Read once and reused, so all five queries use the same id list.
            var limitByIds = GetSelectedCustodians;
            // The five result sets are fetched separately and matched in memory on the (session,
            // custodian) pair.
            var invItemStats = GetInventoryItems(PivotReportBy.Custodian, limitByIds);
            var expandedItemStats = GetExpandedItems(PivotReportBy.Custodian, limitByIds);
            var dupFilterStats = GetFilterItems(PivotReportBy.Custodian, "Duplicate", limitByIds);
            var nistFilterStats = GetFilterItems(PivotReportBy.Custodian, "Nist", limitByIds);
            var customFileHashFilterStats = GetFilterItems(PivotReportBy.Custodian, "CustomFileHash", limitByIds);

            // Inventory statistics drive the rows, so a pair present only in the expanded or
            // filter results gets no row of its own, although the grand total below still counts
            // it.
            foreach (var invItem in invItemStats)
            {
                var row = custodianTable.NewRow();
                // FirstOrDefault returns null when the pair has no match; the ?? 0 fallbacks below
                // then write zeros.
                var expandedItem = expandedItemStats.FirstOrDefault(x => x.ImportSessionID == invItem.ImportSessionID && x.CustodianID == invItem.CustodianID);
                var duplicateItem = dupFilterStats.FirstOrDefault(x => x.ImportSessionID == invItem.ImportSessionID && x.CustodianID == invItem.CustodianID);
                var nistItem = nistFilterStats.FirstOrDefault(x => x.ImportSessionID == invItem.ImportSessionID && x.CustodianID == invItem.CustodianID);
                var customFileHashItem = customFileHashFilterStats.FirstOrDefault(x => x.ImportSessionID == invItem.ImportSessionID && x.CustodianID == invItem.CustodianID);
                // The session columns receive the generic id and label rather than the pair's
                // session, so a custodian found in two sessions produces two rows with the same
                // session columns.
                row["SessionId"] = GenericCustodianId;
                row["SessionLabel"] = GenericCustodianName;
                row["CustodianId"] = invItem.CustodianID;
                // Throws KeyNotFoundException if Sources refers to a custodian id that the
                // custodian model does not list.
                row["CustodianLabel"] = CustodianNames[invItem.CustodianID];
                row["TotalDocumentsInventoried"] = invItem.ItemCount;
                row["TotalDocumentsInventoriedSize"] = invItem.Size;
                row["TotalDocumentsTopLevel"] = expandedItem?.ExpandedCount ?? 0;
                row["TotalDocumentsTopLevelSize"] = expandedItem?.ExpandedSize ?? 0;
                row["TotalExpandedCount"] = expandedItem?.ExpandedFamilyCount ?? 0;
                row["DuplicateCount"] = duplicateItem?.ItemCount ?? 0;
                row["DuplicateFamilyCount"] = duplicateItem?.ItemFamilyCount ?? 0;
                row["DuplicateSize"] = duplicateItem?.Size ?? 0;
                row["NistCount"] = nistItem?.ItemCount ?? 0;
                row["NistFamilyCount"] = nistItem?.ItemFamilyCount ?? 0;
                row["NistSize"] = nistItem?.Size ?? 0;
                row["CustomFileHashCount"] = customFileHashItem?.ItemCount ?? 0;
                row["CustomFileHashFamilyCount"] = customFileHashItem?.ItemFamilyCount ?? 0;
                row["CustomFileHashSize"] = customFileHashItem?.Size ?? 0;
                custodianTable.Rows.Add(row);
            }

            // Counts distinct custodians among the pairs: pairs for custodians 3, 3 and 7 give 2,
            // so a total row is added, while a single custodian spread over several sessions gets
            // none.
            var distinctCustodians = invItemStats.Select(x => x.CustodianID).Distinct().Count();
            //Add rows for total
            if (custodianTable.Rows.Count > 0 && distinctCustodians > 1)
            {
                var row = custodianTable.NewRow();
                row["SessionId"] = GenericSessionId;
                row["SessionLabel"] = GenericSessionName;
                row["CustodianId"] = GenericCustodianId;
                row["CustodianLabel"] = GenericCustodianName;
                // Totals sum the full result lists rather than the table rows; LINQ's Sum on int
                // uses checked arithmetic and throws OverflowException if a count total exceeds
                // int range.
                row["TotalDocumentsInventoried"] = invItemStats.Sum(x => x.ItemCount);
                row["TotalDocumentsInventoriedSize"] = invItemStats.Sum(x => x.Size);
                row["TotalDocumentsTopLevel"] = expandedItemStats.Sum(x => x.ExpandedCount);
                row["TotalDocumentsTopLevelSize"] = expandedItemStats.Sum(x => x.ExpandedSize);
                row["TotalExpandedCount"] = expandedItemStats.Sum(x => x.ExpandedFamilyCount);
                row["DuplicateCount"] = dupFilterStats.Sum(x => x.ItemCount);
                row["DuplicateFamilyCount"] = dupFilterStats.Sum(x => x.ItemFamilyCount);
                row["DuplicateSize"] = dupFilterStats.Sum(x => x.Size);
                row["NistCount"] = nistFilterStats.Sum(x => x.ItemCount);
                row["NistFamilyCount"] = nistFilterStats.Sum(x => x.ItemFamilyCount);
                row["NistSize"] = nistFilterStats.Sum(x => x.Size);
                row["CustomFileHashCount"] = customFileHashFilterStats.Sum(x => x.ItemCount);
                row["CustomFileHashFamilyCount"] = customFileHashFilterStats.Sum(x => x.ItemFamilyCount);
                row["CustomFileHashSize"] = customFileHashFilterStats.Sum(x => x.Size);
                custodianTable.Rows.Add(row);
            }

            // With no rows, one placeholder row is added so the section still renders; its numeric
            // and id columns stay DBNull.
            if (custodianTable.Rows.Count == 0)
            {
                var row = custodianTable.NewRow();
                row["SessionLabel"] = "<No Sessions Found>";
                row["CustodianLabel"] = "<No Custodians Found>";
                custodianTable.Rows.Add(row);
            }

            return custodianTable;
        }

        /// <summary>
        /// Per-pair sums of the Sources counters, used for the TotalDocumentsTopLevel and
        /// TotalExpandedCount columns. Session and Custodian differ only in the column that
        /// limitByIds filters and in the group order; SessionOnly adds no clause, and the callers
        /// in this class pass Session or Custodian.
        /// </summary>
        private IList<ExpandedItemStats> GetExpandedItems(PivotReportBy groupBy, string limitByIds = null)
        {
            // The SQL aliases ImportSessionId, CustodianId, ExpandedCount, ExpandedSize and
            // ExpandedFamilyCount must match the names read here.
            ExpandedItemStats ParseExpandedItemStats(System.Data.Common.DbDataReader r) => new ExpandedItemStats
            {
                ImportSessionID = r.GetInt32("ImportSessionId"),
                CustodianID     = r.GetInt32("CustodianId"),
                ExpandedCount   = r.GetInt32("ExpandedCount"),
                ExpandedSize    = r.GetInt64("ExpandedSize"),
                ExpandedFamilyCount = r.GetInt32("ExpandedFamilyCount"),
            };

            // InventoryCstdnId is aliased to CustodianId so these rows can be matched with the
            // filter statistics, which read CustodianId from the joined items.
            var sql = @"SELECT [ImportSessionId], [InventoryCstdnId] as CustodianId, SUM([Count]) as ExpandedCount, SUM([FamilySize]) as ExpandedSize, SUM([FamilyCount]) as ExpandedFamilyCount FROM SOURCES";

            switch (groupBy)
            {
                case PivotReportBy.Session:
                    // An empty limit string leaves the WHERE clause off, so every session is
                    // included.
                    if (!string.IsNullOrEmpty(limitByIds))
                        sql += " WHERE [ImportSessionId] IN (" + limitByIds + ")";
                    sql += " GROUP BY [ImportSessionId], [InventoryCstdnId] ORDER BY [ImportSessionId], [InventoryCstdnId]";
                    break;
                case PivotReportBy.Custodian:
                    if ( !string.IsNullOrEmpty(limitByIds) )
                        sql += " WHERE [InventoryCstdnId] IN (" + limitByIds + ")";
                    sql += " GROUP BY [InventoryCstdnId], [ImportSessionId] ORDER BY [InventoryCstdnId], [ImportSessionId]";
                    break;
                case PivotReportBy.SessionOnly:
                    break;

            }

            return Qex.ReturnsCollection(ParseExpandedItemStats)
                      .WithText(sql)
                      .Execute();
        }

        /// <summary>
        /// Returns file-type counts in one of three shapes chosen by groupBy; the local parser
        /// detects the shape from the number of result columns, so the SELECT prefixes below and
        /// the parser must stay in step.
        /// </summary>
        private IList<FileTypeItem> GetFileTypeItems(PivotReportBy groupBy, string limitByIds = null)
        {
            // The parser counts the result columns. Three columns (FileType, ItemCount, ItemSize)
            // leave both ids at 0; a fourth column is read as ImportSessionId; a fifth is read as
            // CustodianId. For example, SessionOnly selects four columns, so the session is read
            // and CustodianID stays 0.
            FileTypeItem ParseFileTypeItem(System.Data.Common.DbDataReader r)
            {
                var numOfFields = r.FieldCount;
                var importSessionId = 0;
                var custodianId = 0;

                if (numOfFields > 3)
                {
                    importSessionId = r.GetInt32("ImportSessionId");
                    if (numOfFields > 4)
                    {
                        custodianId = r.GetInt32("CustodianId");
                    }
                }

                return new FileTypeItem { FileType = r.GetInt32("FileType"), ItemCount = r.GetInt32("ItemCount"), ItemSize = r.GetInt64("ItemSize"), ImportSessionID = importSessionId, CustodianID = custodianId };
            }

            // Same exclusion list as GetAllFileTypeItems, so per-session and per-custodian counts
            // use the same item set as the case-wide summary.
            var ignoredContainerFileTypeIds = string.Join(", ", ParentCase.FiltersModel.Filters.IgnoredContainerFileTypes);

            // Session and Custodian select both ids (five columns); SessionOnly selects the
            // session only (four); the FileTypeAnd values add no prefix (three).
            var sql = "SELECT ";
            if ( groupBy == PivotReportBy.Session || groupBy == PivotReportBy.Custodian )
                sql += "Sources.ImportSessionId, CustodianId, ";
            else if ( groupBy == PivotReportBy.SessionOnly )
                sql += "Sources.ImportSessionId, ";
            else if (groupBy == PivotReportBy.FileTypeAndCustodian || groupBy == PivotReportBy.FileTypeAndSession)
                sql ??= ""; //Do nothing 

            // The FROM and WHERE body is shared with GetAllFileTypeItems: items whose FamilyPid is
            // a filterable item's Id, excluding ignored container types.
            sql += $@"InventoryItems.[FileType], Count(1) as ItemCount, Sum(ISNull(InventoryItems.[Size],0)) as ItemSize
            FROM InventoryItems
            Inner Join [Sources] on Sources.[Id] = InventoryItems.SourceId
            Where FamilyPid in (Select a.Id From InventoryItems as a Where a.IsFilterable > 0) 
            And InventoryItems.[FileType] NOT IN ({ignoredContainerFileTypeIds})";

            // Session-style groupings apply the limit list to session ids, so the caller must pass
            // session ids for these values.
            if (groupBy == PivotReportBy.Session || groupBy == PivotReportBy.SessionOnly || groupBy == PivotReportBy.FileTypeAndSession)
            {
                if (!string.IsNullOrEmpty(limitByIds))
                    sql += " And Sources.ImportSessionId in (" + limitByIds + ")";
            }

            // Custodian-style groupings apply the limit list to custodian ids.
            if (groupBy == PivotReportBy.Custodian || groupBy == PivotReportBy.FileTypeAndCustodian)
            {
                if (!string.IsNullOrEmpty(limitByIds))
                    sql += " And CustodianId in (" + limitByIds + ")";
            }

            // The FileTypeAnd values group by file type alone, giving one total per file type
            // across the already limited sessions or custodians; the other values use
            // AppendGrouping with FileType as the trailing group and order column.
            if (groupBy == PivotReportBy.FileTypeAndSession || groupBy == PivotReportBy.FileTypeAndCustodian)
            {
                sql += @" Group by InventoryItems.[FileType]
                            Order by InventoryItems.[FileType]";
            }
            else
            {
                sql += AppendGrouping(groupBy, "InventoryItems.[FileType]");
            }

            return Qex.ReturnsCollection(ParseFileTypeItem)
                      .WithText(sql)
                      .Execute();
        }

        /// <summary>
        /// Two passes fill one table: rows per custodian and file type, followed by per-file-type
        /// totals across the selected custodians under the generic ids and " All" labels.
        /// </summary>
        private DataTable GetFileTypePerCustodianTable()
        {
            // A local provider that shadows the field of the same name; it is used for both passes
            // below.
            var provider = FileIdentificationFactory.CreateFileIdentificationProvider();
            //Set up the data table we are going to return
            var fileTypeTable = new DataTable("tblFileTypePerCustodian");
            fileTypeTable.Columns.Add("SessionId", typeof(long));
            fileTypeTable.Columns.Add("SessionLabel", typeof(string));
            fileTypeTable.Columns.Add("CustodianId", typeof(long));
            fileTypeTable.Columns.Add("CustodianLabel", typeof(string));
            fileTypeTable.Columns.Add("Description", typeof(string));
            fileTypeTable.Columns.Add("ItemCount", typeof(long));
            fileTypeTable.Columns.Add("ItemSize", typeof(long));

            //Process the file types specific to a Custodian
            var fileTypeItems = GetFileTypeItems(PivotReportBy.Custodian, GetSelectedCustodians);
            foreach (var fileTypeItem in fileTypeItems)
            {
                var row = fileTypeTable.NewRow();

                // The session columns receive the generic values, so the rows are told apart by
                // custodian and description only.
                row["SessionId"] = GenericCustodianId;
                row["SessionLabel"] = GenericCustodianName;
                row["CustodianId"] = fileTypeItem.CustodianID;
                // Throws KeyNotFoundException if the custodian id is missing from CustodianNames.
                row["CustodianLabel"] = CustodianNames[fileTypeItem.CustodianID];
                // Maps the numeric FileType stored on items to the provider's description text for
                // display.
                var ident = provider.IdentifyFileType(fileTypeItem.FileType);
                row["Description"] = ident.FileTypeDescription;
                row["ItemCount"] = fileTypeItem.ItemCount;
                row["ItemSize"] = fileTypeItem.ItemSize;

                fileTypeTable.Rows.Add(row);
            }

            //Process the file type totals across all selected custodians
            var fileTypeGItems = GetFileTypeItems(PivotReportBy.FileTypeAndCustodian, GetSelectedCustodians);
            foreach (var fileTypeItem in fileTypeGItems)
            {
                var row = fileTypeTable.NewRow();

                row["SessionId"] = GenericCustodianId;
                row["SessionLabel"] = GenericCustodianName;
                row["CustodianId"] = GenericCustodianId;
                row["CustodianLabel"] = GenericCustodianName;
                var ident = provider.IdentifyFileType(fileTypeItem.FileType);
                row["Description"] = ident.FileTypeDescription;
                row["ItemCount"] = fileTypeItem.ItemCount;
                row["ItemSize"] = fileTypeItem.ItemSize;

                fileTypeTable.Rows.Add(row);
            }

            return fileTypeTable;
        }

        /// <summary>
        /// Up to three passes fill one table: rows per session/custodian pair and file type,
        /// per-file-type totals across the selected sessions, and, when
        /// IncludeSessionCustodianSummary is set, per-session totals across custodians.
        /// </summary>
        private DataTable GetFileTypePerSessionTable()
        {
            var fileTypeTable = new DataTable("tblFileTypePerSession");

            fileTypeTable.Columns.Add("SessionId", typeof(long));
            fileTypeTable.Columns.Add("SessionLabel", typeof(string));
            fileTypeTable.Columns.Add("CustodianId", typeof(long));
            fileTypeTable.Columns.Add("CustodianLabel", typeof(string));
            fileTypeTable.Columns.Add("Description", typeof(string));
            fileTypeTable.Columns.Add("ItemCount", typeof(long));
            fileTypeTable.Columns.Add("ItemSize", typeof(long));

            // Get the items specific to a session or session/custodian pair, add them to the table
            foreach (var fileTypeItem in GetFileTypeItems(PivotReportBy.Session, GetSelectedSessions))
            {
                var row = fileTypeTable.NewRow();

                row["SessionId"] = fileTypeItem.ImportSessionID;
                // Session id 0 resolves to "<No Session Name>" through the entry GetData adds; any
                // other unknown id throws.
                row["SessionLabel"] = ImportSessionLabels[fileTypeItem.ImportSessionID];
                row["CustodianId"] = fileTypeItem.CustodianID;
                row["CustodianLabel"] = CustodianNames[fileTypeItem.CustodianID];
                var ident = provider.IdentifyFileType(fileTypeItem.FileType);
                row["Description"] = ident.FileTypeDescription;
                row["ItemCount"] = fileTypeItem.ItemCount;
                row["ItemSize"] = fileTypeItem.ItemSize;

                fileTypeTable.Rows.Add(row);
            }

            // Get the file type totals across all selected sessions, add them to the table
            foreach (var fileTypeItem in GetFileTypeItems(PivotReportBy.FileTypeAndSession, GetSelectedSessions))
            {
                var row = fileTypeTable.NewRow();

                row["SessionId"] = GenericSessionId;
                row["SessionLabel"] = GenericSessionName;
                row["CustodianId"] = GenericCustodianId;
                row["CustodianLabel"] = GenericCustodianName;
                var ident = provider.IdentifyFileType(fileTypeItem.FileType);
                row["Description"] = ident.FileTypeDescription;
                row["ItemCount"] = fileTypeItem.ItemCount;
                row["ItemSize"] = fileTypeItem.ItemSize;

                fileTypeTable.Rows.Add(row);
            }

            // SessionOnly results have four columns, so the parsed CustodianID is 0 and the rows
            // are marked with the generic custodian values.
            if (IncludeSessionCustodianSummary)
            {
                // Get the totals of each session across all its custodians, add them to the table
                foreach (var fileTypeItem in GetFileTypeItems(PivotReportBy.SessionOnly, GetSelectedSessions))
                {
                    var row = fileTypeTable.NewRow();

                    row["SessionId"] = fileTypeItem.ImportSessionID;
                    row["SessionLabel"] = ImportSessionLabels[fileTypeItem.ImportSessionID];
                    row["CustodianId"] = GenericCustodianId;
                    row["CustodianLabel"] = GenericCustodianName;
                    var ident = provider.IdentifyFileType(fileTypeItem.FileType);
                    row["Description"] = ident.FileTypeDescription;
                    row["ItemCount"] = fileTypeItem.ItemCount;
                    row["ItemSize"] = fileTypeItem.ItemSize;

                    fileTypeTable.Rows.Add(row);
                }
            }

            return fileTypeTable;
        }

        /// <summary>
        /// One row per file type across the whole case; the selection lists and filter flags are
        /// not applied.
        /// </summary>
        private DataTable GetFileTypeSummaryTable()
        {
            var fileTypeTable = new DataTable("tblFileTypeSummary");

            fileTypeTable.Columns.Add("Description", typeof(string));
            fileTypeTable.Columns.Add("ItemCount", typeof(long));
            fileTypeTable.Columns.Add("ItemSize", typeof(long));

            var fileTypeItems = GetAllFileTypeItems();
            foreach (var fileTypeItem in fileTypeItems)
            {
                var row = fileTypeTable.NewRow();

                var ident = provider.IdentifyFileType(fileTypeItem.FileType);
                row["Description"] = ident.FileTypeDescription;
                row["ItemCount"] = fileTypeItem.ItemCount;
                row["ItemSize"] = fileTypeItem.ItemSize;

                fileTypeTable.Rows.Add(row);
            }

            return fileTypeTable;
        }

        /// <summary>
        /// Per-pair count, family size and family count of filterable items whose filterField
        /// column is positive. filterField is placed into the SQL text as a column name; the
        /// callers pass "Duplicate", "Nist" and "CustomFileHash".
        /// </summary>
        private IList<GenericCountSize> GetFilterItems( PivotReportBy groupBy, string filterField, string limitByIds = null )
        {
            GenericCountSize ParseGenericCountSize(System.Data.Common.DbDataReader r) => new GenericCountSize
            {
                ImportSessionID = r.GetInt32("ImportSessionId"),
                CustodianID     = r.GetInt32("CustodianId"),
                ItemCount       = r.GetInt32("ItemCount"),
                Size            = r.GetInt64("Size"),
                ItemFamilyCount = r.GetInt32("ItemFamilyCount")
            };

            // Size sums FamilySize and ItemFamilyCount sums FamilyCount, so the figures describe
            // the families of the flagged items; IsNull turns missing values into 0 before
            // summing.
            var sql = $@"Select Sources.ImportSessionId, CustodianId,
            Count(InventoryItems.[Id]) as ItemCount, Sum(IsNull(InventoryItems.FamilySize,0)) as Size, Sum(IsNull(InventoryItems.FamilyCount,0)) as ItemFamilyCount
            From InventoryItems
            Inner Join [Sources] on Sources.[Id] = InventoryItems.SourceId
            Where InventoryItems.IsFilterable = 1 AND {filterField} > 0";

            // Only Session and Custodian apply the limit list, each to the id column that matches
            // its grouping.
            if (groupBy == PivotReportBy.Session && !string.IsNullOrEmpty(limitByIds))
                sql += " And Sources.ImportSessionId in (" + limitByIds + ")";
            if (groupBy == PivotReportBy.Custodian && !string.IsNullOrEmpty(limitByIds))
                sql += " And CustodianId in (" + limitByIds + ")";

            // No extra fields are passed, so the grouping is on the two id columns in the order
            // that groupBy sets.
            sql += AppendGrouping(groupBy);

            return Qex.ReturnsCollection(ParseGenericCountSize)
                      .WithText(sql)
                      .Execute();
        }

        /// <summary>
        /// Case-wide inventory totals taken from the Sources counters. An aggregate without GROUP
        /// BY returns exactly one row, and the outer IsNull makes it zeros on an empty table, so
        /// GetSummaryTable can index [0].
        /// </summary>
        private IList<GenericCountSize> GetInventoryItems()
        {
            GenericCountSize ParseGenericCountSize(System.Data.Common.DbDataReader r) => new GenericCountSize
            {
                ItemCount = r.GetInt32("ItemCount"),
                Size      = r.GetInt64("Size"),
            };

            // Reads the Inventoried and InventorySize columns of Sources rather than counting
            // InventoryItems rows.
            var sql = @"Select IsNull(Sum([Inventoried]),0) as ItemCount, IsNull(Sum(InventorySize),0) as Size
            From Sources";

            return Qex.ReturnsCollection(ParseGenericCountSize)
                      .WithText(sql)
                      .Execute();
        }

        /// <summary>
        /// Per-pair inventory totals from Sources that drive the rows of the session and custodian
        /// tables; the session and custodian branches mirror GetExpandedItems, so the pairs line up
        /// for in-memory matching.
        /// </summary>
        private IList<GenericCountSize> GetInventoryItems(PivotReportBy groupBy, string limitByIds = null)
        {
            GenericCountSize ParseGenericCountSize(System.Data.Common.DbDataReader r) => new GenericCountSize
            {
                ImportSessionID = r.GetInt32("ImportSessionId"),
                CustodianID     = r.GetInt32("CustodianId"),
                ItemCount       = r.GetInt32("ItemCount"),
                Size            = r.GetInt64("Size"),
            };

            // InventoryCstdnId is aliased to CustodianId so the parser and the matching code can
            // treat these rows like the filter statistics.
            var sql = @"Select Sources.ImportSessionId, InventoryCstdnId as CustodianId,
            Sum(Inventoried) as ItemCount, Sum(IsNull(InventorySize,0)) as Size
            From Sources";

            // The two branches differ only in which id the limit list filters and which id leads
            // the grouping and ordering.
            if (groupBy == PivotReportBy.Session)
            {
                if ( !string.IsNullOrEmpty(limitByIds) )
                    sql += " Where Sources.ImportSessionId in (" + limitByIds + ")";
                sql += " Group by Sources.ImportSessionId, InventoryCstdnId Order by Sources.ImportSessionId, InventoryCstdnId";
            }
            if (groupBy == PivotReportBy.Custodian)
            {
                if (!string.IsNullOrEmpty(limitByIds))
                    sql += " Where InventoryCstdnId in (" + limitByIds + ")";
                sql += " Group by InventoryCstdnId, Sources.ImportSessionId Order by InventoryCstdnId, Sources.ImportSessionId";
            }

            return Qex.ReturnsCollection(ParseGenericCountSize)
                      .WithText(sql)
                      .Execute();
        }

        /// <summary>
        /// Mirrors GetCustodianTable with session-first grouping: one row per session/custodian
        /// pair, a grand total when more than one session appears, optional per-session subtotals,
        /// and a placeholder when empty.
        /// </summary>
        private DataTable GetSessionTable()
        {
            var sessionTable = new DataTable("tblSession");
            sessionTable.Columns.Add("SessionId", typeof(long));
            sessionTable.Columns.Add("SessionLabel", typeof(string));
            sessionTable.Columns.Add("CustodianId", typeof(long));
            sessionTable.Columns.Add("CustodianLabel", typeof(string));
            sessionTable.Columns.Add("TotalDocumentsInventoried", typeof(long));
            sessionTable.Columns.Add("TotalDocumentsInventoriedSize", typeof(long));
            sessionTable.Columns.Add("TotalDocumentsTopLevel", typeof(long));
            sessionTable.Columns.Add("TotalDocumentsTopLevelSize", typeof(long));
            sessionTable.Columns.Add("TotalExpandedCount", typeof(long));
            sessionTable.Columns.Add("DuplicateCount", typeof(long));
            sessionTable.Columns.Add("DuplicateFamilyCount", typeof(long));
            sessionTable.Columns.Add("DuplicateSize", typeof(long));
            sessionTable.Columns.Add("NistCount", typeof(long));
            sessionTable.Columns.Add("NistFamilyCount", typeof(long));
            sessionTable.Columns.Add("NistSize", typeof(long));
            sessionTable.Columns.Add("CustomFileHashCount", typeof(long));
            sessionTable.Columns.Add("CustomFileHashFamilyCount", typeof(long));
            sessionTable.Columns.Add("CustomFileHashSize", typeof(long));

            // Read once so that all five queries share the same session id list.
            var limitByIds = GetSelectedSessions;
            var invItemStats = GetInventoryItems(PivotReportBy.Session, limitByIds);
            var expandedItemStats = GetExpandedItems(PivotReportBy.Session, limitByIds);
            var dupFilterStats = GetFilterItems(PivotReportBy.Session, "Duplicate", limitByIds);
            var nistFilterStats = GetFilterItems(PivotReportBy.Session, "Nist", limitByIds);
            var customFileHashFilterStats = GetFilterItems(PivotReportBy.Session, "CustomFileHash", limitByIds);

            //Add rows for each session/custodian
            foreach (var invItemStat in invItemStats)
            {
                var row = sessionTable.NewRow();
                var expandedItemStat = expandedItemStats.FirstOrDefault(x => x.ImportSessionID == invItemStat.ImportSessionID && x.CustodianID == invItemStat.CustodianID);
                var dupFilterStat = dupFilterStats.FirstOrDefault(x => x.ImportSessionID == invItemStat.ImportSessionID && x.CustodianID == invItemStat.CustodianID);
                var nistFilterStat = nistFilterStats.FirstOrDefault(x => x.ImportSessionID == invItemStat.ImportSessionID && x.CustodianID == invItemStat.CustodianID);
                var customFileHashFilterStat = customFileHashFilterStats.FirstOrDefault(x => x.ImportSessionID == invItemStat.ImportSessionID && x.CustodianID == invItemStat.CustodianID);
                row["SessionId"] = invItemStat.ImportSessionID;
                row["SessionLabel"] = ImportSessionLabels[invItemStat.ImportSessionID];
                // With IncludeSessionCustodianSummary off, the custodian columns show the generic
                // values, but the rows still come one per pair, so a session with two custodians
                // still yields two rows.
                row["CustodianId"] = IncludeSessionCustodianSummary ? invItemStat.CustodianID : GenericCustodianId;
                row["CustodianLabel"] = IncludeSessionCustodianSummary ? CustodianNames[invItemStat.CustodianID] : GenericCustodianName;
                row["TotalDocumentsInventoried"] = invItemStat.ItemCount;
                row["TotalDocumentsInventoriedSize"] = invItemStat.Size;
                row["TotalDocumentsTopLevel"] = expandedItemStat?.ExpandedCount ?? 0;
                row["TotalDocumentsTopLevelSize"] = expandedItemStat?.ExpandedSize ?? 0;
                row["TotalExpandedCount"] = expandedItemStat?.ExpandedFamilyCount ?? 0;
                row["DuplicateCount"] = dupFilterStat?.ItemCount ?? 0;
                row["DuplicateFamilyCount"] = dupFilterStat?.ItemFamilyCount ?? 0;
                row["DuplicateSize"] = dupFilterStat?.Size ?? 0;
                row["NistCount"] = nistFilterStat?.ItemCount ?? 0;
                row["NistFamilyCount"] = nistFilterStat?.ItemFamilyCount ?? 0;
                row["NistSize"] = nistFilterStat?.Size ?? 0;
                row["CustomFileHashCount"] = customFileHashFilterStat?.ItemCount ?? 0;
                row["CustomFileHashFamilyCount"] = customFileHashFilterStat?.ItemFamilyCount ?? 0;
                row["CustomFileHashSize"] = customFileHashFilterStat?.Size ?? 0;
                sessionTable.Rows.Add(row);
            }

            //Add rows for total
            var distinctSessions = invItemStats.Select(x => x.ImportSessionID).Distinct().Count();
            if (sessionTable.Rows != null && distinctSessions > 1)
            {
                var row = sessionTable.NewRow();
                row["SessionId"] = GenericSessionId;
                row["SessionLabel"] = GenericSessionName;
                row["CustodianId"] = GenericCustodianId;
                row["CustodianLabel"] = GenericCustodianName;
                // Like the custodian totals, these sum the complete result lists, including filter
                // or expanded rows whose pair has no inventory row.
                row["TotalDocumentsInventoried"] = invItemStats.Sum(x => x.ItemCount);
                row["TotalDocumentsInventoriedSize"] = invItemStats.Sum(x => x.Size);
                row["TotalDocumentsTopLevel"] = expandedItemStats.Sum(x => x.ExpandedCount);
                row["TotalDocumentsTopLevelSize"] = expandedItemStats.Sum(x => x.ExpandedSize);
                row["TotalExpandedCount"] = expandedItemStats.Sum(x => x.ExpandedFamilyCount);
                row["DuplicateCount"] = dupFilterStats.Sum(x => x.ItemCount);
                row["DuplicateFamilyCount"] = dupFilterStats.Sum(x => x.ItemFamilyCount);
                row["DuplicateSize"] = dupFilterStats.Sum(x => x.Size);
                row["NistCount"] = nistFilterStats.Sum(x => x.ItemCount);
                row["NistFamilyCount"] = nistFilterStats.Sum(x => x.ItemFamilyCount);
                row["NistSize"] = nistFilterStats.Sum(x => x.Size);
                row["CustomFileHashCount"] = customFileHashFilterStats.Sum(x => x.ItemCount);
                row["CustomFileHashFamilyCount"] = customFileHashFilterStats.Sum(x => x.ItemFamilyCount);
                row["CustomFileHashSize"] = customFileHashFilterStats.Sum(x => x.Size);
                sessionTable.Rows.Add(row);
            }

            //Add a breakdown of the stats for each custodian in a session
            if (IncludeSessionCustodianSummary)
            {
                // Picks the sessions that have more than one custodian row: for pairs (1,3), (1,7)
                // and (2,3), session 1 has two rows and gets a subtotal, while session 2 does not.
                var sessionIds = invItemStats.GroupBy(x => x.ImportSessionID).Select(y => new { Sessions = y.Key, Count = y.Count() })
                                                .Where( x => x.Count > 1).Select( y => y.Sessions)
                                                .Distinct();

                //Add rows for totals of each session
                foreach (var sessionId in sessionIds)
                {
                    var row = sessionTable.NewRow();
                    row["SessionId"] = sessionId;
                    row["SessionLabel"] = ImportSessionLabels[sessionId];
                    row["CustodianId"] = GenericCustodianId;
                    row["CustodianLabel"] = GenericCustodianName;
                    // Each column filters its own result list to the session and sums it, so a
                    // session missing from a list contributes 0.
                    row["TotalDocumentsInventoried"] = invItemStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ItemCount);
                    row["TotalDocumentsInventoriedSize"] = invItemStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.Size);
                    row["TotalDocumentsTopLevel"] = expandedItemStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ExpandedCount);
                    row["TotalDocumentsTopLevelSize"] = expandedItemStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ExpandedSize);
                    row["TotalExpandedCount"] = expandedItemStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ExpandedFamilyCount);
                    row["DuplicateCount"] = dupFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ItemCount);
                    row["DuplicateFamilyCount"] = dupFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ItemFamilyCount);
                    row["DuplicateSize"] = dupFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.Size);
                    row["NistCount"] = nistFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ItemCount);
                    row["NistFamilyCount"] = nistFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ItemFamilyCount);
                    row["NistSize"] = nistFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.Size);
                    row["CustomFileHashCount"] = customFileHashFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ItemCount);
                    row["CustomFileHashFamilyCount"] = customFileHashFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.ItemFamilyCount);
                    row["CustomFileHashSize"] = customFileHashFilterStats.Where(x => x.ImportSessionID == sessionId).Sum(x => x.Size);
                    sessionTable.Rows.Add(row);
                }
            }

            // Placeholder row so the section is not empty; the id and numeric columns stay DBNull.
            if (sessionTable.Rows.Count == 0)
            {
                var row = sessionTable.NewRow();
                row["CustodianLabel"] = "<No Custodians Found>";
                row["SessionLabel"] = "<No Sessions Found>";
                sessionTable.Rows.Add(row);
            }

            return sessionTable;
        }

        /// <summary>
        /// A single row of case-wide totals: the two inventory columns come from a Sources query,
        /// and the remaining columns come from the case's filter model rather than SQL, so the
        /// selection lists do not affect this table.
        /// </summary>
        private DataTable GetSummaryTable()
        {
            var summaryTable = new DataTable("tblSummary")
            {
                Columns = {
                    { "TotalDocumentsInventoried", typeof(long)},
                    { "TotalDocumentsInventoriedSize", typeof(long) },
                    { "TotalDocumentsTopLevel", typeof(long) },
                    { "TotalDocumentsTopLevelSize", typeof(long) },
                    { "TotalExpandedCount", typeof(long) },
                    { "DuplicateCount", typeof(long) },
                    { "DuplicateFamilyCount", typeof(long) },
                    { "DuplicateSize", typeof(long) },
                    { "NistCount", typeof(long) },
                    { "NistFamilyCount", typeof(long) },
                    { "NistSize", typeof(long) },
                    { "CustomFileHashCount", typeof(long) },
                    { "CustomFileHashFamilyCount", typeof(long) },
                    { "CustomFileHashSize", typeof(long) }
                }
            };

            //Set up a new Row
            var row = summaryTable.NewRow();

            //Get the Stat values
            var invItems = GetInventoryItems();
            // The filter model already holds the totals for the top-level items and for the
            // duplicate, Nist and custom file hash filters; they are copied here as they are.
            var filters = ParentCase.FiltersModel.Filters;

            // The null-conditional operator covers a null result list only; the query itself
            // returns one row.
            row["TotalDocumentsInventoried"] = invItems?[0].ItemCount ?? 0;
            row["TotalDocumentsInventoriedSize"] = invItems?[0].Size ?? 0;
            row["TotalDocumentsTopLevel"] = filters.ItemsTotalCount;
            row["TotalDocumentsTopLevelSize"] = filters.ItemsTotalFamilySize;
            row["TotalExpandedCount"] = filters.ItemsTotalFamilyCount;
            row["DuplicateCount"] = filters.DuplicatesFilter.ItemsTotalCount;
            row["DuplicateFamilyCount"] = filters.DuplicatesFilter.ItemsTotalFamilyCount;
            row["DuplicateSize"] = filters.DuplicatesFilter.ItemsTotalFamilySize;
            row["NistCount"] = filters.NistFilter.ItemsTotalCount;
            row["NistFamilyCount"] = filters.NistFilter.ItemsTotalFamilyCount;
            row["NistSize"] = filters.NistFilter.ItemsTotalFamilySize;
            row["CustomFileHashCount"] = filters.CustomFileHashFilter.ItemsTotalCount;
            row["CustomFileHashFamilyCount"] = filters.CustomFileHashFilter.ItemsTotalFamilyCount;
            row["CustomFileHashSize"] = filters.CustomFileHashFilter.ItemsTotalFamilySize;

            summaryTable.Rows.Add(row);

            return summaryTable;
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Holds one row of GetExpandedItems; matched to the inventory rows by ImportSessionID and
        /// CustodianID.
        /// </summary>
        private class ExpandedItemStats
        {
            public int CustodianID { get; set; }
            public int ExpandedFamilyCount { get; set; }
            public int ExpandedCount { get; set; }
            public long ExpandedSize { get; set; }
            public int ImportSessionID { get; set; }
        }

        /// <summary>
        /// One row of a file-type query; ImportSessionID and CustodianID stay 0 when the query
        /// shape does not select them.
        /// </summary>
        private class FileTypeItem
        {
            public int CustodianID { get; set; }
            public int FileType { get; set; }
            public int ImportSessionID { get; set; }
            public int ItemCount { get; set; }
            public long ItemSize { get; set; }
        }

        /// <summary>
        /// Shared by both inventory queries and the filter query; the case-wide inventory query
        /// fills only ItemCount and Size, and ItemFamilyCount is filled only by GetFilterItems.
        /// </summary>
        private class GenericCountSize
        {
            public int CustodianID { get; set; }
            public int ImportSessionID { get; set; }
            public int ItemCount { get; set; }
            public int ItemFamilyCount { get; set; }
            public long Size { get; set; }
        }

        /// <summary>
        /// Chooses the grouping, the leading sort key and the id column that a limit list filters.
        /// Session and Custodian keep both ids, SessionOnly keeps the session, and the two
        /// FileTypeAnd values give per-file-type totals while choosing whether the limit applies to
        /// sessions or to custodians.
        /// </summary>
        private enum PivotReportBy
        {
            Session,
            Custodian,
            SessionOnly,
            FileTypeAndCustodian,
            FileTypeAndSession
        }

        #endregion
    }
}
