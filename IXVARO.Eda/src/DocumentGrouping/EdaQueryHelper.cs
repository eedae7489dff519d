/*
 * Builds SQL WHERE and JOIN fragments that filter InventoryItems rows by lists of category ids.
 * Each AddCondition call with a non-empty id list records the condition kind and appends one
 * parenthesized OR group. WhereClause ANDs those groups together. JoinClause is rebuilt from the
 * recorded kinds on every read, so callers combine both fragments only after all conditions are
 * added. The two private lists grow together, one entry each per accepted call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.DocumentGrouping
{
    public class EdaQueryHelper
    {
        /// <summary>
        /// These fragments assume InventoryItems is already in the outer query; paired joins must
        /// keep their order because the second one references a table the first introduces.
        /// </summary>
        public const string JOIN_MAP_SOURCES =
            "JOIN Sources ON InventoryItems.SourceId = Sources.Id";
        public const string JOIN_MAP_IMPORT_SESSIONS =
            "JOIN ImportSessions ON Sources.ImportSessionId = ImportSessions.Id";
        public const string JOIN_MAP_SAVED_SEARCH_RESULTS =
            "JOIN SavedSearchResults ON InventoryItems.Id = SavedSearchResults.InventoryItemID";
        public const string JOIN_MAP_SAVED_SEARCHES =
            "JOIN SavedSearches ON SavedSearchResults.SavedSearchID = SavedSearches.ID";
        public const string JOIN_MAP_EXPORT_ITEMS =
            "JOIN ExportItems ON InventoryItems.Id = ExportItems.InventoryItemID";
        public const string JOIN_MAP_EXPORTS =
            "JOIN Exports ON ExportItems.ExportID = Exports.ID";
        public const string JOIN_INVENTORY_ITEM_PEOPLE_MONIKERS =
            "JOIN InventoryItemPeopleMonikers ON InventoryItems.Id = InventoryItemPeopleMonikers.InventoryItemID";

        /// <summary>
        /// Condition kinds in the order they were accepted; JoinClause derives the needed tables
        /// from this list alone.
        /// </summary>
        private List<QueryConditions> _queryConditions = new List<QueryConditions>();
        private List<string> _whereParts = new List<string>();

        public void AddCondition(QueryConditions queryCondition, IEnumerable<int> categoryIDs)
        {
            // A null or empty id list adds nothing, so neither a join nor a where group is
            // recorded for it.
            if (categoryIDs != null && categoryIDs.Count() > 0)
            {
                _queryConditions.Add(queryCondition);

                var sqlConditions = new List<string>();
                string columnName;
                foreach(var categoryId in categoryIDs)
                {
                    columnName = string.Empty;

                    // The column depends only on queryCondition, not on the id; an unrecognized
                    // kind throws on the first id, before anything is appended to _whereParts.
                    switch (queryCondition)
                    {
                        case QueryConditions.Custodian:
                            columnName = "InventoryItems.CustodianId";
                            break;
                        case QueryConditions.DocumentType:
                            columnName = "InventoryItems.MetaType";
                            break;
                        case QueryConditions.Export:
                            columnName = "Exports.ID";
                            break;
                        case QueryConditions.FileType:
                            columnName = "InventoryItems.FileType";
                            break;
                        case QueryConditions.ImportSession:
                            columnName = "ImportSessions.Id";
                            break;
                        case QueryConditions.SavedSearch:
                            columnName = "SavedSearches.ID";
                            break;
                        case QueryConditions.Source:
                            columnName = "InventoryItems.SourceID";
                            break;
                        case QueryConditions.Conversants:
                            columnName = "InventoryItemPeopleMonikers.PeopleMonikerID";
                            break;
                        default:
                            throw new Exception("Unrecognized QueryCondition: " + queryCondition.ToString());
                    }

                    // Ids are ints written straight into the SQL text; for Custodian with ids 3
                    // and 7 this produces "InventoryItems.CustodianId = 3" and
                    // "InventoryItems.CustodianId = 7".
                    sqlConditions.Add(string.Format(columnName + " = {0}", categoryId));
                }

                // Continuing the example, the group becomes "(InventoryItems.CustodianId = 3 OR
                // InventoryItems.CustodianId = 7)", so each call is one self-contained OR clause.
                _whereParts.Add("(" + string.Join(" OR ", sqlConditions) + ")");
            }
        }

        public bool HasWhere { get { return _whereParts.Count > 0; } }

        /// <summary>
        /// Groups from separate calls are ANDed, one per line; the result is an empty string when
        /// no condition was accepted.
        /// </summary>
        public string WhereClause { get { return string.Join(Environment.NewLine + "AND ", _whereParts); } }

        /// <summary>
        /// Builds the full join text just to test it, so it is true only when a recorded kind needs
        /// a join.
        /// </summary>
        public bool HasJoin { get { return !string.IsNullOrWhiteSpace(JoinClause); } }

        public string JoinClause
        {
            get
            {
                // Recomputed on each read; recording the same kind twice emits its join lines
                // twice.
                List<string> joinParts = new List<string>();

                foreach (var c in _queryConditions)
                {
                    switch (c)
                    {
                        case QueryConditions.Export:
                            joinParts.Add(JOIN_MAP_EXPORT_ITEMS);
                            joinParts.Add(JOIN_MAP_EXPORTS);
                            break;
                        case QueryConditions.ImportSession:
                            joinParts.Add(JOIN_MAP_SOURCES);
                            joinParts.Add(JOIN_MAP_IMPORT_SESSIONS);
                            break;
                        case QueryConditions.SavedSearch:
                            joinParts.Add(JOIN_MAP_SAVED_SEARCH_RESULTS);
                            joinParts.Add(JOIN_MAP_SAVED_SEARCHES);
                            break;
                        case QueryConditions.Conversants:
                            joinParts.Add(JOIN_INVENTORY_ITEM_PEOPLE_MONIKERS);
                            break;
                        // These conditions do not need joins
                        case QueryConditions.Custodian:
                        case QueryConditions.DocumentType:
                        case QueryConditions.Source:
                        case QueryConditions.FileType:
                            break;
                        default:
                            throw new Exception("Unrecognized QueryCondition: " + c.ToString());
                    }
                }

                return string.Join(Environment.NewLine, joinParts);
            }
        }
    }
}
