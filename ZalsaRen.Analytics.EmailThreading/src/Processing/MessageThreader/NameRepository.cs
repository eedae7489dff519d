/*
 * Gives the name matching engine access to name data through stored procedures in the Threading
 * schema, run via the shared IDatabase. Read methods return lists, and update methods run one
 * procedure call per address or name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using IXVARO.Analytics.Common.Database;

namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader {
    public class NameRepository : INameRepository {
        public NameRepository(IDatabase database) {
            if (database == null) throw new ArgumentNullException("database");
            _database = database;
        }

        /// <summary>
        /// Each row is a (name id, matching name id) pair, grouped under its first id. Duplicate
        /// pairs collapse and each pair keeps the direction it was stored in. For example, rows
        /// (1,2), (1,3) and (2,1) give {1: {2, 3}, 2: {1}}.
        /// </summary>
        public Dictionary<int, HashSet<int>> GetNameMatches() {
            // return results in a hash table for fast lookups
            IList<Tuple<int, int>> results = _database.ExecuteCollection<Tuple<int, int>>("Threading.NameMatch_GetAll", CommandType.StoredProcedure);
            var nameTable = new Dictionary<int, HashSet<int>>();
            foreach (Tuple<int, int> row in results) {
                HashSet<int> nameSet;
                if (!nameTable.TryGetValue(row.Item1, out nameSet)) {
                    nameSet = new HashSet<int>();
                    nameTable.Add(row.Item1, nameSet);
                }
                nameSet.Add(row.Item2);
            }
            return nameTable;
        }

        public IList<String> GetAddressesWithMultipleNames() {
            return _database.ExecuteCollection<string>("Threading.Name_GetAddresses_WithMultipleNames", CommandType.StoredProcedure);
        }

        public void MatchNamesWithSameEmailAddress(string address) {
            _database.ExecuteNonQuery("Threading.Name_Update_MatchNamesWithSameAddress", CommandType.StoredProcedure,
                                      new SqlParameter("@address", address));
        }

        /// <summary>
        /// Returns the names reported by Name_GetNames_WithMultipleAddresses; the engine then
        /// processes each one with MatchNamesForName.
        /// </summary>
        public IList<string> GetNamesWithoutTheAddress() {
            return _database.ExecuteCollection<string>("Threading.Name_GetNames_WithMultipleAddresses", CommandType.StoredProcedure);
        }

        public void MatchNamesForName(string name) {
            _database.ExecuteNonQuery("Threading.Name_Update_MatchNamesWithSameName", CommandType.StoredProcedure,
                                      new SqlParameter("@name", name));
        }

        /// <summary>
        /// Deletes every stored name match. InferNameMatches calls this first so the rebuild starts
        /// from empty.
        /// </summary>
        public void DropOldInferences() {
            _database.ExecuteNonQuery("Threading.NameMatch_DeleteAll", CommandType.StoredProcedure);
        }

        private readonly IDatabase _database;
    }
}
