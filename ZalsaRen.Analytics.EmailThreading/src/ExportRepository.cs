/*
 * Reads export data for threaded documents from the Threading stored procedures through the
 * injected IDatabase. The other two lookups take a result-set id, such as the one
 * GetMostRecentCompletedResultSet returns. GetIndexDataForDocument maps one result row into an
 * IndexInfo. It turns the stored slash-separated thread index into a dotted one and folds two
 * inclusiveness flags into a bool and a readable reason.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using ZalsaRen.Analytics.EmailThreading.Repositories;

namespace ZalsaRen.Analytics.EmailThreading
{
	public class ExportRepository : IExportRepository
	{
		private readonly IDatabase _database;
		public ExportRepository(IDatabase database)
		{
			// A null database is rejected here, so every later call can use _database without a
			// check.
			if (database == null)
			{
				throw new ArgumentNullException("database");
			}
			_database = database;
		}
		public int GetMostRecentCompletedResultSet()
		{
			return _database.ExecuteScalar<int>("Threading.ResultSet_GetId_ForMostRecentCompletedSet", CommandType.StoredProcedure, new SqlParameter[0]);
		}
		public DateTime GetModificationDateForThread(int threadId, int resultSet)
		{
			SqlParameter[] args = new SqlParameter[]
			{
				new SqlParameter("@threadId", threadId),
				new SqlParameter("@resultSet", resultSet)
			};
			return _database.ExecuteScalar<DateTime>("Threading.Result_GetModificationDate_ForThread", CommandType.StoredProcedure, args);
		}
		public IndexInfo GetIndexDataForDocument(string docId, int resultSet)
		{
			// Column ordinals 0 to 8 must match the procedure's result column order, and a
			// reordered column breaks this mapping. Columns 5 and 6 are the message and attachment
			// inclusiveness flags, and either one makes the document inclusive.
			ResultParser<IndexInfo> parser = delegate(System.Data.Common.DbDataReader reader)
			{
				string parentId = reader.GetStringNullable(0);
				int threadId = reader.GetInt32(1);
				int threadSize = reader.GetInt32(2);
				string threadIndex = reader.GetString(3);
				int threadSort = reader.GetInt32(4);
				bool inclusive = reader.GetBoolean(5) || reader.GetBoolean(6);
				string inclusiveReason = GetInclusiveReason(reader.GetBoolean(5), reader.GetBoolean(6));
				DateTime modificationDate = reader.GetDateTime(7);
				int? attachmentNumber = reader.GetInt32Nullable(8);
				if (attachmentNumber.HasValue)
				{
					// Attachments get an "A<n>" segment, so index "1/2/" with attachment 3 becomes
					// "1/2/A3/".
					threadIndex = threadIndex + "A" + attachmentNumber.Value.ToString() + "/";
				}
				// Strips the outer slashes and turns the rest into dots, so "1/2/A3/" becomes
				// "1.2.A3" and "/4/" becomes "4".
				threadIndex = threadIndex.Trim(new char[]
				{
					'/'
				}).Replace('/', '.');
				return new IndexInfo(parentId, threadId, threadSize, threadIndex, threadSort, inclusive, inclusiveReason, modificationDate, attachmentNumber.HasValue);
			};
			return _database.ExecuteScalar<IndexInfo>("Threading.Result_GetIndexData_ForDocument", parser, CommandType.StoredProcedure, new SqlParameter[]
			{
				new SqlParameter("@docid", docId),
				new SqlParameter("@resultSet", resultSet)
			});
		}
		/// <summary>
		/// Combines the two flags into "Message", "Attachment" or "Message, Attachment", or an
		/// empty string when neither is set.
		/// </summary>
		private static string GetInclusiveReason(bool inclusiveMessage, bool inclusiveAttachment)
		{
			string reason = inclusiveMessage ? "Message" : "";
			if (inclusiveAttachment)
			{
				reason += (string.IsNullOrWhiteSpace(reason) ? "" : ", ") + "Attachment";
			}
			return reason;
		}
	}
}
