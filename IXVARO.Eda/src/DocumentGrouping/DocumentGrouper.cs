/*
 * Counts the case's filtered inventory items per category and builds them into a tree, returns
 * lists of matching item IDs, and tags or untags those items. GetDocumentGroups builds one T-SQL
 * statement from shared select, join and where fragments, grouping with ROLLUP over the chosen
 * category types in the order given. When a search term is set, it first loads the search hits
 * into a session temp table on the same connection, so the query can join to it. GetDocuments and
 * TagDocuments filter by category IDs through EdaQueryHelper, then apply the search and paging
 * over the ID list in memory. Group and category names come from a lazily built InfoCache that
 * lasts as long as the instance.
 */
namespace IXVARO.Eda.DocumentGrouping {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using IXVARO.Eda.Filters;
    using IXVARO.Eda.Models;
    using IXVARO.Eda.Models.Tagging;
    using IXVARO.Eda.Search;
    using IXVARO.EdaData;
    using IXVARO.EdaData.PeopleMonikers;
    using Microsoft.Data.SqlClient;
    using VELMELIA.Logging;

    /// <summary>
    /// Holds the case it queries and an ExtendedStats switch that is read each time SQL is built,
    /// so changing the switch affects only later calls.
    /// </summary>
    public class DocumentGrouper {
        private readonly IEdaCase _edaCase;
        /// <summary>
        /// Used with a "#" prefix in the CREATE TABLE, the bulk copy destination and the join, so
        /// it names a local temp table that lives only for the connection's session.
        /// </summary>
        private const string TEMP_SEARCH_RESULTS_TABLE_NAME = "TempSearchSlicer";
        private InfoCache _InfoCache;
        /// <summary>
        /// Built on first use and then reused, so category names are loaded at most once per
        /// DocumentGrouper.
        /// </summary>
        private InfoCache InfoCache {
            get {
                if (this._InfoCache == null) {
                    this._InfoCache = new InfoCache(this._edaCase);
                }

                return this._InfoCache;
            }
        }
        /// <summary>
        /// When true, queries also sum family count and size over each item's family parent, and
        /// DocumentGroup nodes get FamilyCount and Size instead of zero.
        /// </summary>
        public bool ExtendedStats { get; set; }

        /// <summary>
        /// The extended columns read ParentInventoryItems, an alias that exists only through the
        /// join GetBaseJoinPart adds under the same ExtendedStats flag, so the two must stay
        /// switched together.
        /// </summary>
        private string BaseSelectPart {
            get {
                var part = "COUNT(DISTINCT InventoryItems.Id) AS 'Count'";
                if (this.ExtendedStats) {
                    part = "COUNT(DISTINCT InventoryItems.Id) AS 'Count', SUM(DISTINCT ParentInventoryItems.familycount) AS 'Family Count', SUM(DISTINCT ParentInventoryItems.size) AS 'Size'";
                }

                return part;
            }
        }

        /// <summary>
        /// Builds the shared WHERE body: only items with IsFilteredFamily = 1, whose date bounds
        /// overlap the requested range, optionally also items with no date. The result leaves one
        /// parenthesis open until the includeWithoutDate step closes it, so the date test and the
        /// IS NULL alternative form one group ANDed with the family test.
        /// </summary>
        private string GetBaseWherePart(DateTime? startDate = null, DateTime? endDate = null, bool includeWithoutDate = true) {
            var wherePart = "InventoryItems.IsFilteredFamily = 1";
            // A missing start or end takes the inventory's own minimum or maximum date, so leaving
            // one side open covers everything on that side.
            if (startDate == null) { startDate = DateRangeFilter.GetInventoryMinimumDate(this._edaCase); };
            if (endDate == null) { endDate = DateRangeFilter.GetInventoryMaximumDate(this._edaCase); };
            // The Minimal processing level compares family lower and upper dates using only the
            // date part with inclusive bounds. Other levels use the DateFilter bounds instead.
            if (this._edaCase.Properties.FilterProcessingLevel == FilterProcessingLevels.Minimal)
            {
                wherePart = wherePart + string.Format(Environment.NewLine + @"AND ((('{0}' <= InventoryItems.FamilyLowerDate OR '{0}' <= InventoryItems.FamilyUpperDate)
                    AND ('{1}' >= InventoryItems.FamilyLowerDate OR '{1}' >= InventoryItems.FamilyUpperDate))", startDate.Value.Date.ToShortDateString(), endDate.Value.Date.ToShortDateString());
            } 
            else { 
                // The end date is moved one day later and compared with a strict > against the
                // upper bound, so with endDate 15 March the text becomes '16 March' and items
                // whose upper bound falls anywhere on the 15th still match.
                endDate = endDate.Value.AddDays(1);
                wherePart = wherePart + string.Format(Environment.NewLine + @"AND ((('{0}' <= InventoryItems.DateFilterLowerBound OR '{0}' <= InventoryItems.DateFilterUpperBound)
                    AND ('{1}' >= InventoryItems.DateFilterLowerBound OR '{1}' > InventoryItems.DateFilterUpperBound))", startDate.Value.Date.ToShortDateString(), endDate.Value.Date.ToShortDateString());
            }

            

            // The IS NULL test uses the same column family as the branch above, so undated items
            // are taken from whichever bound set the processing level selected.
            if (includeWithoutDate) {
                wherePart += this._edaCase.Properties.FilterProcessingLevel == FilterProcessingLevels.Minimal ? "OR InventoryItems.FamilyLowerDate IS NULL)" : "OR InventoryItems.DateFilterLowerBound IS NULL)";
            } else {
                wherePart += ")";
            }
            
            return wherePart;
        }

        private string SourcesJoinPart {
            get {
                return "JOIN Sources ON InventoryItems.SourceId = Sources.Id";
            }
        }

        private string ImportSessionsJoinPart {
            get {
                return "JOIN ImportSessions ON Sources.ImportSessionId = ImportSessions.Id";
            }
        }

        private string SavedSearchResultsJoinPart {
            get {
                return "JOIN SavedSearchResults ON InventoryItems.Id = SavedSearchResults.InventoryItemID";
            }
        }

        private string SavedSearchesJoinPart {
            get {
                return "JOIN SavedSearches ON SavedSearchResults.SavedSearchID = SavedSearches.ID";
            }
        }

        private string ExportItemsJoinPart {
            get {
                return "JOIN ExportItems ON InventoryItems.Id = ExportItems.InventoryItemID";
            }
        }

        private string ExportsJoinPart {
            get {
                return "JOIN Exports ON ExportItems.ExportID = Exports.ID";
            }
        }

        /// <summary>
        /// Returns joins that every query here needs. The temp table join limits rows to search
        /// hits and works only after that table has been created on the same connection.
        /// </summary>
        private string GetBaseJoinPart(bool includeTempSearchJoin) {
            var joinPart = "";
            if (this.ExtendedStats) {
                joinPart = @"JOIN InventoryItems ParentInventoryItems on ParentInventoryItems.id = InventoryItems.FamilyPid" + Environment.NewLine;
            }

            if (includeTempSearchJoin) {
                joinPart += string.Format(@"JOIN #{0} ON InventoryItems.Id = #{0}.InventoryItemID", TEMP_SEARCH_RESULTS_TABLE_NAME) + Environment.NewLine;
            }

            return joinPart;
        }

        /// <summary>
        /// extendedStats only sets the initial value of ExtendedStats.
        /// </summary>
        public DocumentGrouper(IEdaCase edaCase, bool extendedStats = false) {
            this._edaCase = edaCase;
            this.ExtendedStats = extendedStats;
        }

        /// <summary>
        /// Returns a root node with the total count, whose children are groups of the first type,
        /// each holding groups of the second type, and so on. Node counts come from the ROLLUP
        /// subtotal rows. A null type list yields a root with no children.
        /// </summary>
        public DocumentGroup GetDocumentGroups(IEnumerable<DocumentGroupTypes> documentGroupTypes, string searchTerm = null, DateTime? startDate = null, DateTime? endDate = null, bool includeWithoutDate = true) {
            var searchTermExists = !string.IsNullOrWhiteSpace(searchTerm);
            DocumentGroup rootLevelDocumentGroup = null;
            // A null list becomes empty so the tree-building loop below can enumerate it without a
            // check.
            documentGroupTypes = documentGroupTypes ?? new DocumentGroupTypes[] { };
            // With no group types this ungrouped aggregate stays as the query and returns one
            // totals row, which becomes the root alone.
            var sql = string.Format(@"SELECT {0} FROM InventoryItems {1}
WHERE {2}", this.BaseSelectPart, this.GetBaseJoinPart(searchTermExists), this.GetBaseWherePart(startDate, endDate, includeWithoutDate));
            if ((documentGroupTypes != null) && (documentGroupTypes.Count() > 0)) {
                var selectClauseParts = new List<string>();
                var groupByClauseParts = new List<string>();
                var joinParts = new List<string>();
                var whereParts = new List<string>();
                // Each type adds one output column, one grouping column and any joins it needs.
                // The grouping column order follows the caller's order and sets the tree's
                // nesting.
                foreach (var documentGroupType in documentGroupTypes) {
                    switch (documentGroupType) {
                        case DocumentGroupTypes.ImportSessions:
                            selectClauseParts.Add(string.Format("ImportSessions.Id AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("ImportSessions.Id");
                            joinParts.Add(this.SourcesJoinPart);
                            joinParts.Add(this.ImportSessionsJoinPart);
                            break;
                        case DocumentGroupTypes.Custodians:
                            selectClauseParts.Add(string.Format("InventoryItems.CustodianID AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("InventoryItems.CustodianID");
                            break;
                        case DocumentGroupTypes.DocumentTypes:
                            selectClauseParts.Add(string.Format("InventoryItems.MetaType AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("InventoryItems.MetaType");
                            break;
                        case DocumentGroupTypes.Sources:
                            selectClauseParts.Add(string.Format("InventoryItems.SourceID AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("InventoryItems.SourceId");
                            break;
                        case DocumentGroupTypes.SavedSearches:
                            selectClauseParts.Add(string.Format("SavedSearches.ID AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("SavedSearches.ID");
                            // Only saved searches in the Cached state count, so uncached searches
                            // never appear as groups.
                            whereParts.Add(string.Format("SavedSearches.Status = '{0}'", SavedSearchState.Cached.ToString()));
                            joinParts.Add(this.SavedSearchResultsJoinPart);
                            joinParts.Add(this.SavedSearchesJoinPart);
                            break;
                        case DocumentGroupTypes.Exports:
                            selectClauseParts.Add(string.Format("Exports.ID AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("Exports.ID");
                            joinParts.Add(this.ExportItemsJoinPart);
                            joinParts.Add(this.ExportsJoinPart);
                            break;
                        case DocumentGroupTypes.FileTypes:
                            selectClauseParts.Add(string.Format("InventoryItems.FileType AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("InventoryItems.FileType");
                            break;
                        case DocumentGroupTypes.Conversants:
                            selectClauseParts.Add(string.Format("InventoryItemPeopleMonikers.PeopleMonikerID AS '{0}'", this.GetColumnName(documentGroupType)));
                            groupByClauseParts.Add("InventoryItemPeopleMonikers.PeopleMonikerID");
                            // One item can link to several people monikers, so this join can count
                            // an item under more than one conversant group.
                            joinParts.Add("JOIN InventoryItemPeopleMonikers ON InventoryItems.Id = InventoryItemPeopleMonikers.InventoryItemID");
                            break;
                        default: throw new Exception("Unrecognized DocumentGroupType: " + documentGroupType.ToString());
                    }
                }

                var selectClause = string.Join(", ", selectClauseParts);
                sql = string.Format(@"SELECT {0}, {1}", selectClause, this.BaseSelectPart) + Environment.NewLine;

                sql += "FROM InventoryItems" + Environment.NewLine;
                sql += this.GetBaseJoinPart(searchTermExists);
                if (joinParts.Count > 0) {
                    sql += string.Join(Environment.NewLine, joinParts) + Environment.NewLine;
                }

                sql += "WHERE " + this.GetBaseWherePart(startDate, endDate, includeWithoutDate) + Environment.NewLine;
                if (whereParts.Count > 0) {
                    sql += "AND " + string.Join(Environment.NewLine + "AND ", whereParts) + Environment.NewLine;
                }

                // ROLLUP adds subtotal rows in which the trailing grouping columns are NULL, plus
                // a grand total row with every grouping column NULL. Those rows provide the counts
                // for the inner and root nodes.
                sql += string.Format("GROUP BY ROLLUP({0})", string.Join(", ", groupByClauseParts)) + Environment.NewLine;
                // SQL Server sorts NULLs first in ascending order, so the grand total row comes
                // first and each subtotal row comes before the more detailed rows under it. The
                // tree loop depends on this order.
                sql += string.Format("ORDER BY {0}", string.Join(", ", groupByClauseParts)) + Environment.NewLine;

            }

            using (var conn = new SqlConnection(this._edaCase.Connector.GenerateConnectionString(false))) {
                //If required, populate temp table with search results
                if (searchTermExists) {

                    // The connection is opened here and kept open so the temp table creation, the
                    // bulk copy and the final Fill all run in one session. Without search, Fill
                    // opens and closes the connection itself.
                    conn.Open();

                    //Run search and get sorted results back
                    var search = new Search(this._edaCase);
                    search.CalculateFacets = false;
                    //No need to include SubjectLine hits, as results should match between slicer count meta section and the results section
                    search.Execute(searchTerm.Trim(), this._edaCase.InventoryItemModel.GetItemsIncludedSearch());

                    // InventoryItemID is the primary key, so each hit ID may appear only once; a
                    // repeated ID would make the bulk copy fail.
                    using (var command = new SqlCommand(string.Format(@"CREATE TABLE #{0} ([InventoryItemID] [int] PRIMARY KEY (InventoryItemID))", TEMP_SEARCH_RESULTS_TABLE_NAME), conn)) {
                        command.ExecuteNonQuery();
                    }

                    //Populate a separate temp table with search results
                    var dataTable = new DataTable(TEMP_SEARCH_RESULTS_TABLE_NAME);
                    dataTable.Columns.Add(new DataColumn("InventoryItemID", typeof(Int32)));

                    foreach (var inventoryItemID in search.SearchResults.GetInventoryItemIDs()) {
                        var dr = dataTable.NewRow();
                        dr[0] = inventoryItemID;
                        dataTable.Rows.Add(dr);
                    }
                    dataTable.AcceptChanges();

                    //Insert in bulk into temp table
                    using (var sqlCopy = new SqlBulkCopy(conn)) {
                        // The destination needs the "#" prefix to reach the session temp table
                        // created above.
                        sqlCopy.DestinationTableName = string.Format("#{0}", TEMP_SEARCH_RESULTS_TABLE_NAME);
                        sqlCopy.WriteToServer(dataTable);
                    }

                    
                }

                //Extract final result
                using (var adapter = new SqlDataAdapter(sql, conn)) {
                    var dataTable = new DataTable();
                    // Fill runs on the still open connection, so the query can see the temp table.
                    adapter.Fill(dataTable);

                    if (dataTable.Rows.Count > 0) {
                        foreach (DataRow dr in dataTable.Rows) {
                            // The first row is the grand total because of the ordering. Its sums
                            // are checked for DBNull, since SUM over no rows gives NULL.
                            if (rootLevelDocumentGroup == null) {
                                //initialize Root Level Document Group
                                rootLevelDocumentGroup = new DocumentGroup() {
                                    Count = Convert.ToInt32(dr["Count"]),
                                    FamilyCount = this.ExtendedStats && !(dr["Family Count"] is DBNull) ? Convert.ToInt32(dr["Family Count"]) : 0,
                                    Size = this.ExtendedStats && !(dr["Size"] is DBNull) ? Convert.ToDouble(dr["Size"]) : 0,
                                    Children = new List<DocumentGroup>(),
                                };
                            } else {
                                //Inner Nodes
                                DocumentGroup lastParent = rootLevelDocumentGroup;
                                // Each later row walks down from the root, one level per group
                                // type. Example with types Custodians then FileTypes: row (5,
                                // NULL, 60) creates custodian 5 with count 60, then row (5, 3, 20)
                                // finds custodian 5 and creates file type 3 under it with count
                                // 20.
                                foreach (DocumentGroupTypes documentGroupType in documentGroupTypes) {
                                    var columnName = this.GetColumnName(documentGroupType);
                                    // A NULL column reads as an empty string, which marks a
                                    // rolled-up level, and that level is skipped.
                                    if (dr[columnName].ToString() != string.Empty) {
                                        var groupID = Convert.ToInt32(dr[columnName]);
                                        // Children are matched by both ID and type, so equal IDs
                                        // of different categories stay separate nodes.
                                        var newLastParent = lastParent.Children.Where(x => (x.DocumentGroupDescriptor.ID == groupID) && (x.DocumentGroupDescriptor.Type == documentGroupType)).FirstOrDefault();
                                        if (newLastParent == null) {
                                            // Counts are copied only when a node is first created.
                                            // Because the subtotal row sorts first, a node keeps
                                            // the subtotal for its whole group rather than the
                                            // count of any single detail row.
                                            newLastParent = new DocumentGroup() {
                                                DocumentGroupDescriptor = new DocumentGroupDescriptor() {
                                                    ID = groupID,
                                                    Name = this.GetGroupName(documentGroupType, groupID),
                                                    Type = documentGroupType
                                                },
                                                Count = Convert.ToInt32(dr["Count"]),
                                                FamilyCount = this.ExtendedStats ? Convert.ToInt32(dr["Family Count"]) : 0,
                                                Size = this.ExtendedStats ? Convert.ToDouble(dr["Size"]) : 0,
                                                Children = new List<DocumentGroup>()
                                            };
                                            lastParent.Children.Add(newLastParent);
                                        }

                                        lastParent = newLastParent;
                                    }
                                }
                            }
                        }
                    } else {
                        //0 results found, initialize root with 0
                        //initialize Root Level Document Group
                        rootLevelDocumentGroup = new DocumentGroup() {
                            Count = 0,
                            FamilyCount = 0,
                            Size = 0,
                            Children = new List<DocumentGroup>(),
                        };
                    }


                }
            }

            return rootLevelDocumentGroup;
        }

        /// <summary>
        /// Looks up the display name for an ID in the per-type map from InfoCache.
        /// </summary>
        private string GetGroupName(
            DocumentGroupTypes documentGroupType,
            int groupID)
        {

            return this.InfoCache.GetCache(documentGroupType)[groupID];
        }

        /// <summary>
        /// Supplies both the SQL column alias and the DataRow lookup key, so the query and the tree
        /// builder agree on each type's column.
        /// </summary>
        private string GetColumnName(DocumentGroupTypes documentGroupType) {
            switch (documentGroupType) {
                case DocumentGroupTypes.Custodians: return "CustodianID";
                case DocumentGroupTypes.DocumentTypes: return "DocumentType";
                case DocumentGroupTypes.ImportSessions: return "ImportSessionID";
                case DocumentGroupTypes.Sources: return "SourceID";
                case DocumentGroupTypes.SavedSearches: return "SavedSearchID";
                case DocumentGroupTypes.Exports: return "ExportID";
                case DocumentGroupTypes.FileTypes: return "FileType";
                case DocumentGroupTypes.Conversants: return "PeopleMOnikerID";
                default: throw new Exception("Unknown DocumentGroupType: " + documentGroupType.ToString());
            }
        }

        /// <summary>
        /// Only Conversants can be searched by name; that case passes the filter and paging to the
        /// people moniker model and echoes its page data back. Every other type throws, in line
        /// with IsCategorySearchable.
        /// </summary>
        public CategorySearchResult SearchCategory(DocumentGroupTypes documentGroupType, string matchName, int pageNumber = 1, int pageSize = 10) {
            var categorySearchResult = new CategorySearchResult();
            switch (documentGroupType) {
                case DocumentGroupTypes.Conversants: {
                        var monikerList = this._edaCase.PeopleMonikersModel.GetMonikers(matchName, pageNumber, pageSize);
                        categorySearchResult.PageNumber = monikerList.PageNumber;
                        categorySearchResult.PageSize = monikerList.PageSize;
                        categorySearchResult.ResultCount = monikerList.ResultCount;
                        var results = new List<DocumentGroupDescriptor>();
                        foreach (var moniker in monikerList.PeopleMonikers) {
                            results.Add(new DocumentGroupDescriptor() {
                                ID = moniker.ID,
                                Name = moniker.Moniker,
                                Type = DocumentGroupTypes.Conversants
                            });
                        }
                        categorySearchResult.Results = results;
                    }
                    break;
                case DocumentGroupTypes.Custodians:
                case DocumentGroupTypes.DocumentTypes:
                case DocumentGroupTypes.Exports:
                case DocumentGroupTypes.FileTypes:
                case DocumentGroupTypes.ImportSessions:
                case DocumentGroupTypes.SavedSearches:
                case DocumentGroupTypes.Sources:
                default: throw new Exception("SearchCategory not supported for DocumentGroupType: " + documentGroupType.ToString());
            }

            return categorySearchResult;
        }

        /// <summary>
        /// Returns one entry for each DocumentGroupTypes value, with its descriptors sorted by
        /// name. A new enum value must also be handled in IsCategoryExhaustive and
        /// IsCategorySearchable, which throw on values they don't list.
        /// </summary>
        public IEnumerable<CategoryInfo> GetCategories() {

            var categoryInformations = new List<CategoryInfo>();
            foreach (DocumentGroupTypes dgt in Enum.GetValues(typeof(DocumentGroupTypes))) {
                var categoryInfo = new CategoryInfo() {
                    DocumentGroupType = dgt,
                    IsExhaustive = IsCategoryExhaustive(dgt),
                    IsSearchable = IsCategorySearchable(dgt),
                };
                categoryInfo.DocumentGroupDescriptors = this.InfoCache.GetCache(dgt).OrderBy(x => x.Value).Select(x => new DocumentGroupDescriptor() { ID = x.Key, Name = x.Value, Type = dgt }).ToList();
                categoryInfo.GroupCount = categoryInfo.DocumentGroupDescriptors.Count();

                if (dgt == DocumentGroupTypes.Conversants)
                {
                    // For Conversants the group count comes from the model's total moniker count
                    // rather than from the number of descriptors loaded from the cache.
                    categoryInfo.GroupCount = this._edaCase.PeopleMonikersModel.TotalMonikerCount();
                }

                categoryInformations.Add(categoryInfo);
            }



            return categoryInformations;
        }

        /// <summary>
        /// Logs the inputs, then gathers every item that matches the same filters GetDocuments uses
        /// and adds the tag when tagValue is true or removes it when false.
        /// </summary>
        public void TagDocuments(int tagID, bool tagValue, IEnumerable<DocumentGroupDescriptor> documentGroupDescriptors, string searchTerm = null, DateTime? startDate = null, DateTime? endDate = null, bool includeWithoutDate = true) {

            VELMELIALoggerInfoInterpolator loggerInpolator = $@"Tagging - Input parameters
                        caseName: {this._edaCase.Properties.Name},  tagID: {tagID}, tagValue: {tagValue}, searchTerm: {searchTerm}, startDate: {startDate}, endDate: {endDate}, includeWithoutDate: {includeWithoutDate}, 
                        documentGroupDescriptors: { Newtonsoft.Json.JsonConvert.SerializeObject(documentGroupDescriptors)}";

            Log.Info(loggerInpolator );


            Log.Info("Tagging - Get list of documents to tag based on input parameters");
            // pageNumber and pageSize are both null, so GetDocuments returns every matching ID,
            // not just one page.
            var documentList = this.GetDocuments(documentGroupDescriptors, searchTerm: searchTerm, pageNumber: null, pageSize: null, startDate: startDate, endDate: endDate, includeWithoutDate: includeWithoutDate);
            if (tagValue) {
                this._edaCase.TaggingModel.AddTag(documentList.InventoryItemIDs, tagID);
            } else {
                this._edaCase.TaggingModel.RemoveTag(documentList.InventoryItemIDs, tagID);
            }
        }

        /// <summary>
        /// Filters by the given group descriptors and date range in SQL, then applies the search
        /// term and paging in memory. With a search term, pageNumber and pageSize must be both null
        /// or both set, since a single null reaches Nullable.Value and throws.
        /// </summary>
        public DocumentList GetDocuments(IEnumerable<DocumentGroupDescriptor> documentGroupDescriptors, string searchTerm = null, int? pageNumber = 1, int? pageSize = 100, DateTime? startDate = null, DateTime? endDate = null, bool includeWithoutDate = true) {
            var searchTermExists = !string.IsNullOrWhiteSpace(searchTerm);

            //Build sql & parameters, if needed
            var query = new EdaQueryHelper();
            if (documentGroupDescriptors != null) {
                // Every type is visited and passes its own ID subset to the query helper. Null
                // descriptors are dropped before the type match.
                foreach (DocumentGroupTypes dgt in Enum.GetValues(typeof(DocumentGroupTypes))) {
                    var ids = documentGroupDescriptors
                        .Where(x => (x != null) && (x.Type == dgt))
                        .Select(x => x.ID);
                    switch (dgt) {
                        case DocumentGroupTypes.Custodians:
                            query.AddCondition(QueryConditions.Custodian, ids);
                            break;
                        case DocumentGroupTypes.DocumentTypes:
                            query.AddCondition(QueryConditions.DocumentType, ids);
                            break;
                        case DocumentGroupTypes.ImportSessions:
                            query.AddCondition(QueryConditions.ImportSession, ids);
                            break;
                        case DocumentGroupTypes.Sources:
                            query.AddCondition(QueryConditions.Source, ids);
                            break;
                        case DocumentGroupTypes.SavedSearches:
                            query.AddCondition(QueryConditions.SavedSearch, ids);
                            break;
                        case DocumentGroupTypes.Exports:
                            query.AddCondition(QueryConditions.Export, ids);
                            break;
                        case DocumentGroupTypes.FileTypes:
                            query.AddCondition(QueryConditions.FileType, ids);
                            break;
                        case DocumentGroupTypes.Conversants:
                            query.AddCondition(QueryConditions.Conversants, ids);
                            break;
                        default: throw new Exception("Unrecognized DocumentGroupType: " + dgt.ToString());
                    }
                }
            }

            // This query does not use the temp table; the search is applied afterwards over the ID
            // list this query returns.
            string sql = @"SELECT Distinct(InventoryItems.ID) FROM InventoryItems";
            if (query.HasJoin) {
                sql += Environment.NewLine + string.Join(Environment.NewLine, new[] { query.JoinClause });
            }

            sql += Environment.NewLine + "WHERE " + this.GetBaseWherePart(startDate, endDate, includeWithoutDate);
            if (query.HasWhere) {
                sql += Environment.NewLine + "AND " + string.Join(Environment.NewLine + "AND ", new[] { query.WhereClause });
            }

            // Sorting by ID gives a stable order, so the in-memory paging below returns consistent
            // pages.
            sql += Environment.NewLine + "ORDER BY InventoryItems.ID";

            var results = new List<int>();


            //Get results from database
            using (var adapter = new SqlDataAdapter(sql, this._edaCase.Connector.GenerateConnectionString(false))) {
                var dataTable = new DataTable();
                adapter.Fill(dataTable);
                foreach (DataRow dr in dataTable.Rows) {
                    results.Add(Convert.ToInt32(dr["ID"]));
                }
            }

            //Get search results, if needed
            var totalResults = results.Count;

            // With search, AdHocSearch pages over the SQL IDs and supplies the total; with both
            // paging values null it asks for page 1 sized to the whole list. Without search, page
            // 3 of size 100 skips 200 IDs and takes the next 100.
            if (searchTermExists) {
                //Do search
                var adHocSearch = new Searches.AdHocSearch(this._edaCase);
                Searches.AdHocSearchResult adHocSearchResult = null;
                if ((pageNumber == null) && (pageSize == null)) {
                    adHocSearchResult = adHocSearch.Search(searchTerm, results, 1, results.Count);
                } else {
                    adHocSearchResult = adHocSearch.Search(searchTerm, results, pageNumber.Value, pageSize.Value);
                }
                results = adHocSearchResult.InventoryItemIDs.ToList();
                totalResults = adHocSearchResult.ResultCount;
            } else if ((pageNumber != null) && (pageSize != null)) {
                //Return requested # of results
                results = results.Skip((pageNumber.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();
            }

            // Null paging values are stored as 0.
            var documentList = new DocumentList() { PageNumber = pageNumber.GetValueOrDefault(), PageSize = pageSize.GetValueOrDefault(), InventoryItemIDs = results, ResultCount = totalResults };
            return documentList;
        }

        #region Query Params        
        /// <summary>
        /// Static switch over the category types: ImportSessions, Custodians, Sources, FileTypes
        /// and DocumentTypes give true, the other three give false, and an unlisted value throws.
        /// </summary>
        public static bool IsCategoryExhaustive(DocumentGroupTypes documentGroupType) {
            switch (documentGroupType) {
                case DocumentGroupTypes.ImportSessions:
                case DocumentGroupTypes.Custodians:
                case DocumentGroupTypes.Sources:
                case DocumentGroupTypes.FileTypes:
                case DocumentGroupTypes.DocumentTypes: return true;
                case DocumentGroupTypes.SavedSearches:
                case DocumentGroupTypes.Exports:
                case DocumentGroupTypes.Conversants: return false;
                default: throw new Exception("Unrecognized documentGroupType: " + documentGroupType.ToString());
            }
        }

        /// <summary>
        /// True only for Conversants, which is the only type SearchCategory handles.
        /// </summary>
        public static bool IsCategorySearchable(DocumentGroupTypes documentGroupType) {
            switch (documentGroupType) {
                case DocumentGroupTypes.Conversants: return true;
                case DocumentGroupTypes.DocumentTypes:
                case DocumentGroupTypes.Custodians:
                case DocumentGroupTypes.Sources:
                case DocumentGroupTypes.ImportSessions:
                case DocumentGroupTypes.FileTypes:
                case DocumentGroupTypes.Exports:
                case DocumentGroupTypes.SavedSearches:
                    return false;
                default: throw new Exception("Unrecognized documentGroupType: " + documentGroupType.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// One page of item IDs together with the total number of matches across all pages.
    /// </summary>
    public class DocumentList {
        public int ResultCount { get; set; }
        public IList<int> InventoryItemIDs { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int PageCount {
            get {
                // This is ceiling division: with 250 results and PageSize 100, the division gives
                // 2 and the remainder 50 adds one page, so PageCount is 3. With PageSize 0, as
                // when GetDocuments ran without paging, the division throws DivideByZeroException.
                var pageCount = this.ResultCount / this.PageSize;
                if ((this.ResultCount % this.PageSize) > 0) {
                    pageCount++;
                }

                return pageCount;
            }
        }
    }
}
