/*
 * Turns in-memory sequences of GUIDs or integers into single-column DataTables that Dapper sends
 * to SQL Server as table-valued parameters. Each table has one "Value" column, so SQL can read it
 * with SELECT [Value] or join on it. The sequence is enumerated once, and an empty sequence gives
 * an empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using static Dapper.SqlMapper;

namespace IXVARO.Eda.Repositories
{
    public static class RepositoryExtensions
    {
        internal static ICustomQueryParameter CreateGuidList(this IEnumerable<Guid> guids)
        {
            var dataTable = new DataTable
            {
                Columns = { { "Value", typeof(Guid) } }
            };

            foreach (var guid in guids) dataTable.Rows.Add(guid);

            // The type name must match a user-defined table type in the database whose single
            // column accepts a Guid.
            return dataTable.AsTableValuedParameter("[dbo].[GuidList]");
        }

        internal static ICustomQueryParameter CreateIdList(this IEnumerable<int> ids)
        {
            var idList = new DataTable { Columns = { { "Value", typeof(int) } } };
            foreach (var id in ids) idList.Rows.Add(id);
            return idList.AsTableValuedParameter("[dbo].[IntList]");
        }

        /// <summary>
        /// Builds exactly the same IntList shape as CreateIdList; the two differ only in name.
        /// </summary>
        internal static ICustomQueryParameter CreateInventoryItemIdList(this IEnumerable<int> ids)
        {
            var idList = new DataTable { Columns = { { "Value", typeof(int) } } };
            foreach (var id in ids) idList.Rows.Add(id);
            return idList.AsTableValuedParameter("[dbo].[IntList]");
        }
    }
}
