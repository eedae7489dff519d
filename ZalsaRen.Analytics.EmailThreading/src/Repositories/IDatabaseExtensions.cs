using System.Data;
using System.Linq;
using IXVARO.Analytics.Common.Database;

namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
	public static class IDatabaseExtensions
	{
		/// <summary>
		/// Each entry is {tableName, indexName}, and both are escaped. A SqlException on one index
		/// is ignored and the loop moves on to the next.
		/// </summary>
		public static void RebuildIndexes(this IDatabase self, string[][] indexesToCleanUp)
		{
			foreach (var alterIndex in
				from item in indexesToCleanUp
				select new {item, tableToImprove = item[0]}
				into a
				select string.Format("ALTER INDEX [{0}] ON [Threading].[{1}] REBUILD", EscapeIdentifier(a.item[1]), EscapeIdentifier(a.tableToImprove)))
			{
				try
				{
					self.ExecuteNonQuery(alterIndex, CommandType.Text);
				}
				catch (System.Data.SqlClient.SqlException)
				{
				}
			}
		}

		private static string EscapeIdentifier(string name)
		{
			// Doubling "]" keeps the name inside its brackets. Example: "a]b" becomes "a]]b".
			return name == null ? null : name.Replace("]", "]]");
		}
	}
}
