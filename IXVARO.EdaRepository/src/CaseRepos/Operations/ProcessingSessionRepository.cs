/*
 * Stores and reads processing sessions and their items in SQL tables, running every statement
 * through the QueryExecutor passed to the constructor. Sessions are inserted, read by id and moved
 * to a new state, with states and types stored as enum name strings. Items link a session to
 * import sessions, sources or inventory items; they are added singly or in batches and read back
 * as rows or as a sorted, distinct list of source ids. Most write methods return without touching
 * the database when the session id is not positive. Session methods log a DbException and rethrow
 * it.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using System.Collections.Generic;
using System.Data.Common;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	internal sealed class ProcessingSessionRepository : IProcessingSessionRepository
	{
		#region internal constants

		/// <summary>
		/// Used by UpdateSessionState; LastUpdated comes from the server's UTC clock, not from the
		/// caller.
		/// </summary>
		internal const string SessionStateUpdateSql =
			@"
UPDATE [dbo].[ProcessingSessions]
SET [SessionState] = @SessionState,
    [LastUpdated] = GETUTCDATE()
WHERE [id] = @ProcessingSessionId
";

		#endregion
		#region private fields

		private readonly QueryExecutor Qex;

		#endregion
		#region internal constructor
		internal ProcessingSessionRepository(QueryExecutor qex)
		{
			Qex = qex;
		}
		#endregion Constructor

		#region internal methods
		#region Processing Sessions methods

		public IXVARO.EdaData.ProcessingSession AddSession(
			IXVARO.EdaData.DefinedWorkflowType workflowType,
			string description,
			IXVARO.EdaData.ProcessingSessionState sessionState)
		{
			try
			{
				// OUTPUT INSERTED returns the new row, including the generated Id and server
				// timestamps, to ParseProcessingSession, so no second query is needed.
				// Descriptions over 200 characters are cut to 197 plus "...", which is exactly
				// 200; a 250-character description is stored as 200 characters.
				return Qex.ReturnsScalar(ParseProcessingSession)
					.WithText(
						@"
INSERT INTO [dbo].[ProcessingSessions] ([Created],[Description],[SessionType],[SessionState],[LastUpdated])
OUTPUT INSERTED.[Id], INSERTED.[Created], INSERTED.[Description], INSERTED.[SessionType], INSERTED.[SessionState], INSERTED.[LastUpdated]
VALUES (GETUTCDATE(), @Description, @SessionType, @SessionState, GETUTCDATE())
")
					.AddStringParameter("@Description", description.Length <= 200 ? description : description.Substring(0, 197) + "...")
					.AddStringParameter("@SessionType", workflowType.ToString())
					.AddStringParameter("@SessionState", sessionState.ToString())
					.Execute();
			}
			catch (DbException sqlEx)
			{
				Log.Error($"Error adding ProcessingSession of type {workflowType}, Description: {description}, ProcessingSessionState: {sessionState}.  Error: {sqlEx.ToLogMessage()}");
				// A bare throw keeps the original stack trace, so the caller still sees the
				// failure after it is logged.
				throw;
			}
		}

		public EdaData.ProcessingSession GetProcessingSession(int procSessId)
		{
			try
			{
				return Qex.ReturnsScalar(ParseProcessingSession)
					.WithText(
						@"
SELECT [Id], [Created], [Description], [SessionType], [SessionState], [LastUpdated]
FROM [dbo].[ProcessingSessions]
WHERE [id] = @Id
")
					.AddIntParameter("@Id", procSessId)
					.Execute();
			}
			catch (DbException sqlEx)
			{
				// Read failures are logged as warnings, while write failures elsewhere are logged
				// as errors.
				Log.Warning($"Issue retrieving ProcessingSession ID: {procSessId}.  Error: {sqlEx.ToLogMessage()}");
				throw;
			}
		}

		public void UpdateSessionState(int procSessId, IXVARO.EdaData.ProcessingSessionState newState)
		{
			// Ids of zero or below are ignored without any database call.
			if (procSessId <= 0)
				return; //Apply could be called on a default export.Processing Session object (never added or retrieved)
			try
			{
				Qex.ReturnsNothing()
					.WithText(SessionStateUpdateSql)
					.AddIntParameter("@ProcessingSessionId", procSessId)
					.AddStringParameter("@SessionState", newState.ToString())
					.Execute();
			}
			catch (DbException sqlEx)
			{
				Log.Error($"Error updating ProcessingSession ID: {procSessId} to new state: {newState}.  Error: {sqlEx.ToLogMessage()}");
				throw;
			}
		}

		public void AddProcessingSessionItem(EdaData.ProcessingSessionItem processingSessionItem)
		{
			// Zero is sent as NULL, so an unset link is stored as NULL rather than 0.
			// ParseProcessingSessionItem reads these columns with a default of 0, so the round
			// trip pairs 0 in code with NULL in the table.
			static int? GetNullableIntValue(int? intValue) => intValue == 0 ? null : intValue;

			//Apply could be called on a default export.Processing Session object (never added or retrieved)
			if (processingSessionItem.ProcSessId <= 0)
				return;

			// There is no try/catch here, so database errors reach the caller without being
			// logged.
			Qex.ReturnsNothing()
				.WithText(
					@"
INSERT INTO [dbo].[ProcessingSessionItems] 
       ([ProcSessId], [ImportSessionId], [SourceId], [InventoryItemId])
VALUES (@ProcSessId, @ImportSessionId, @SourceId, @InventoryItemId)
")
				.AddIntParameter("@ProcSessId", processingSessionItem.ProcSessId)
				.AddIntNullableParameter("@ImportSessionId", GetNullableIntValue(processingSessionItem.ImportSessionId))
				.AddIntNullableParameter("@SourceId", GetNullableIntValue(processingSessionItem.SourceId))
				.AddIntNullableParameter("@InventoryItemId", GetNullableIntValue(processingSessionItem.InventoryItemId))
				.Execute();
		}

		public void AddProcessingSessionInventoryIds(int procSessId, IEnumerable<int> inventoryIds)
		{
			//Apply could be called on a default export.Processing Session object (never added or retrieved)
			if (inventoryIds.IsNullOrEmpty() || procSessId <= 0)
				return;

			// The command is built once with the fixed session id. Each batch then only replaces
			// the @InventoryIds list parameter before running it.
			var qexBase = Qex.ReturnsNothing()
				.WithText(
					@"
INSERT INTO [dbo].[ProcessingSessionItems] 
       ([ProcSessId], [InventoryItemId])
SELECT @ProcSessId, Ids.[Value]
FROM @InventoryIds Ids
")
				.AddIntParameter("@ProcSessId", procSessId);

			// Ids are sent in chunks of 10000. For example, 25000 ids run three inserts of 10000,
			// 10000 and 5000 rows. Each chunk is a separate statement, so a failure partway leaves
			// the earlier chunks inserted.
			foreach (var batch in inventoryIds.Batch(10000))
			{
				qexBase.AddOrUpdateIntListParameter("@InventoryIds", batch)
					.Execute();
			}
		}

		/// <summary>
		/// Returns every item row for the session, with no ORDER BY, so the row order is not fixed.
		/// </summary>
		public IList<EdaData.ProcessingSessionItem> GetProcessingSessionItems(int procSessId)
		{
			return Qex.ReturnsCollection<EdaData.ProcessingSessionItem>(ParseProcessingSessionItem)
				.WithText(
					@"
SELECT [Id]
      ,[ProcSessId]
      ,[ImportSessionId]
      ,[SourceId]
      ,[InventoryItemId]
FROM [dbo].[ProcessingSessionItems]
WHERE [ProcSessId] = @ProcessingSessionId
")
				.AddIntParameter("@ProcessingSessionId", procSessId)
				.Execute();
		}

		/// <summary>
		/// UNION removes a source id reached through more than one path, so each id appears once,
		/// sorted ascending.
		/// </summary>
		public IList<int> GetProcessingSessionSourceIds(int procSessId)
		{
			//Go through the ProcessingSessionItems (may contain source and/or import sessions - get all the resulting source ids.
			return Qex.ReturnsCollection<int>()
				.WithText(
					@"
SELECT s.Id AS SourceId
FROM dbo.ProcessingSessionItems AS psi
INNER JOIN dbo.Sources AS s ON s.ImportSessionId = psi.ImportSessionId
WHERE psi.ProcSessId = @ProcSessId
  AND psi.ImportSessionId IS NOT NULL
UNION
SELECT psi.SourceId
FROM dbo.ProcessingSessionItems AS psi
WHERE psi.ProcSessId = @ProcSessId
  AND psi.SourceId IS NOT NULL
UNION
SELECT ii.SourceId
FROM dbo.ProcessingSessionItems AS psi
INNER JOIN dbo.InventoryItems AS ii ON ii.Id = psi.InventoryItemId
WHERE psi.ProcSessId = @ProcSessId
  AND psi.InventoryItemId IS NOT NULL
ORDER BY SourceId;
")
				.AddIntParameter("@ProcSessId", procSessId)
				.Execute();
		}

		#endregion

		#endregion
		#region private Parse methods

		/// <summary>
		/// SessionState is parsed from the enum name that the write methods store with ToString, so
		/// stored text must match an enum member name.
		/// </summary>
		private static IXVARO.EdaData.ProcessingSession ParseProcessingSession(System.Data.Common.DbDataReader reader)
		{
			return new IXVARO.EdaData.ProcessingSession
			{
				Id = reader.GetInt32("Id"),
				Created = reader.GetDateTime("Created"),
				Description = reader.GetStringNullable("Description"),
				SessionType = reader.GetString("SessionType"),
				SessionState = reader.GetEnumFromString<IXVARO.EdaData.ProcessingSessionState>("SessionState"),
				LastUpdated = reader.GetDateTime("LastUpdated")
			};
		}

		/// <summary>
		/// Columns are read by name, and the three link columns fall back to 0, matching the
		/// 0-as-NULL rule in AddProcessingSessionItem.
		/// </summary>
		private IXVARO.EdaData.ProcessingSessionItem ParseProcessingSessionItem(System.Data.Common.DbDataReader reader)
		{
			return new IXVARO.EdaData.ProcessingSessionItem
			{
				Id = reader.GetInt32("Id"),
				ProcSessId = reader.GetInt32("ProcSessId"),
				ImportSessionId = reader.GetInt32("ImportSessionId", 0),
				SourceId = reader.GetInt32("SourceId", 0),
				InventoryItemId = reader.GetInt32("InventoryItemId", 0)
			};
		}
		#endregion
	}//end class ProcessingSessionRepository
}//end namespace IXVARO.EdaRepository.CaseRepos.Operations
