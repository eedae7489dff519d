/*
 * Reads and writes import session rows and finds sessions through their related Sources and
 * InventoryItems rows. Each method builds one parameterized SQL command on the shared
 * QueryExecutor, picks a scalar or collection result and a row parser, and runs it at once, so no
 * state is kept between calls. Full session rows go through one shared parser, while the export
 * and source lookups map their own narrower column sets.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Import;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	internal sealed class ImportSessionRepository : IImportSessionRepository
	{
		/// <summary>
		/// Used by every method; set once in the constructor.
		/// </summary>
		private readonly QueryExecutor Qex;

		internal ImportSessionRepository(QueryExecutor qex)
		{
			Qex = qex;
		}

		/// <summary>
		/// OUTPUT INSERTED.Id returns the identity of the new row; Created is stored as the current
		/// UTC time and Creator as the operating system user name.
		/// </summary>
		public int CreateSession(string newSessionLabel)
			=> Qex.ReturnsScalar<int>()
				.WithText(@"
INSERT INTO [dbo].[ImportSessions]
       ([Label], [Created], [Creator])
OUTPUT INSERTED.Id
VALUES (@label,  @created,  @creator)
")
				.AddStringParameter("@label", newSessionLabel)
				.AddDateTimeParameter("@created", DateTime.UtcNow)
				.AddStringParameter("@creator", Environment.UserName)
				.Execute();

		public ICollection<ImportSession> GetAllImportSessions()
			=> Qex.ReturnsCollection(ParseImportSession)
				.WithText("SELECT [Id], [Label], [Description], [Creator], [Created] FROM [dbo].[ImportSessions]")
				.Execute();

		public ICollection<string> GetAllLabels()
			=> Qex.ReturnsCollection<string>()
				.WithText("SELECT [Label] FROM [dbo].[ImportSessions]")
				.Execute();

		public int GetCountOfSessions() => Qex.ReturnsScalar<int>()
			.WithText("SELECT COUNT(*) FROM [dbo].[ImportSessions]")
			.Execute();

		public ImportSession GetImportSessionById(int importSetId)
			=> Qex.ReturnsScalar(ParseImportSession)
				.WithText(@"
SELECT [Id], [Label], [Description], [Creator], [Created] 
FROM [dbo].[ImportSessions]
WHERE [Id] = @id
")
				.AddIntParameter("@id", importSetId)
				.Execute();

		public ImportSession GetImportSessionByLabel(string importSetLabel)
			=> Qex.ReturnsScalar(ParseImportSession)
				.WithText(@"
SELECT [Id], [Label], [Description], [Creator], [Created] 
FROM [dbo].[ImportSessions]
WHERE [Label] = @importSetLabel
")
				.AddStringParameter("@importSetLabel", importSetLabel)
				.Execute();

		public ICollection<ImportSessionExportData> GetImportSessionDataForExport()
		{
			// Maps the aliased columns of the join below; Type is read as text and parsed into a
			// SourceType by name.
			static ImportSessionExportData ParseImportSessionExportData(DbDataReader r) => new ImportSessionExportData
			{
				SourceId = r.GetInt32("SourceId"),
				SourceName = r.GetString("SourceName"),
				Type = r.GetEnumFromString<SourceType>("Type"),
				SourcePath = r.GetString("SourcePath"),
				ImportSessionName = r.GetString("ImportSessionName"),
				ImportSessionId = r.GetInt32("ImportSessionId")
			};
			// The inner join leaves out any source whose ImportSessionId matches no session.
			return Qex.ReturnsCollection(ParseImportSessionExportData)
				.WithText(@"
SELECT s.[Id] AS SourceId, s.[Label] AS [SourceName], s.[Type], s.[Input] AS [SourcePath], sess.[Label] AS [ImportSessionName], sess.[Id] AS [ImportSessionId]
FROM [dbo].[Sources] AS s
INNER JOIN [dbo].[ImportSessions] AS sess ON s.[ImportSessionId] = sess.[Id]
")
				.Execute();
		}

		/// <summary>
		/// Fills only Id and Label; the other ImportSession properties keep their defaults.
		/// </summary>
		public ImportSession GetImportSessionForSourceId(int sourceId)
			=> Qex.ReturnsScalar(r => new ImportSession
			{
				Id = r.GetInt32("Id"),
				Label = r.GetString("Label")
			})
			.WithText(@"
SELECT sess.[Id], sess.[Label] FROM [dbo].[ImportSessions] sess
INNER JOIN [dbo].[Sources] s ON s.[ImportSessionId] = sess.[Id]
WHERE s.[Id] = @sourceId
")
			.AddIntParameter("@sourceId", sourceId)
			.Execute();

		/// <summary>
		/// Goes from the custodian's inventory items to their sources, so the query can match one
		/// row per item.
		/// </summary>
		public int GetImportSessionIdByCustodianId(int custodianId)
			=> Qex.ReturnsScalar<int>()
				.WithText(@"
SELECT s.[ImportSessionId] FROM [dbo].[InventoryItems] ii
JOIN [dbo].[Sources] s ON s.[Id] = ii.[SourceId]
WHERE ii.[CustodianId] = @custodianId
")
				.AddIntParameter("@custodianId", custodianId)
				.Execute();

		/// <summary>
		/// Source labels are matched exactly, and the session id comes through the source's
		/// ImportSessionId.
		/// </summary>
		public int GetImportSessionIdForSourceLabel(string sourceLabel)
			=> Qex.ReturnsScalar<int>()
				.WithText(@"
SELECT sess.[Id] FROM [dbo].[ImportSessions] sess
INNER JOIN [dbo].[Sources] s ON s.[ImportSessionId] = sess.[Id]
WHERE s.[Label] = @sourceLabel
")
				.AddStringParameter("@sourceLabel", sourceLabel)
				.Execute();

		public ICollection<ImportSession> GetImportSessions(IEnumerable<int> sessionIds)
		{
			// Returns an empty list without a database call when IsNullOrEmpty holds for the ids.
			if (sessionIds.IsNullOrEmpty()) return new List<ImportSession>();
			// Ids are deduplicated and sent as a list parameter that the query joins on its Value
			// column, so ids [3, 3, 5] return sessions 3 and 5 once each.
			return Qex.ReturnsCollection(ParseImportSession)
				.WithText(@"
SELECT ist.[Id], ist.[Label], ist.[Description], ist.[Creator], ist.[Created] 
FROM [dbo].[ImportSessions] ist
INNER JOIN @sessionIds ids ON ids.[Value] = ist.[Id]
")
				.AddIntListParameter("@sessionIds", sessionIds.Distinct())
				.Execute();
		}

		/// <summary>
		/// The left join keeps sources with no session; COALESCE gives them the "LegacySession"
		/// label. The result is keyed by source id.
		/// </summary>
		public SortedList<int, string> GetSessionLabelsBySource()
			=> Qex.ReturnsCollection(r => (SourceId: r.GetInt32("SourceId"),
						Label: r.GetString("Label")))
				.WithText(@"
SELECT s.[Id] AS [SourceId], COALESCE(sess.[Label], @legacySessionLabel) AS [Label]
FROM [dbo].[Sources] AS s
LEFT OUTER JOIN [dbo].[ImportSessions] sess ON s.[ImportSessionId] = sess.[Id]
")
				.AddStringParameter("@legacySessionLabel", "LegacySession")
				.Execute()
				.ToSortedList(i => i.SourceId, l => l.Label);

		/// <summary>
		/// Compares only the date part of Created with today's UTC date, which matches
		/// CreateSession storing Created in UTC.
		/// </summary>
		public int NumberOfSessionsCreatedToday()
			=> Qex.ReturnsScalar<int>()
				.WithText(@"
SELECT COUNT(*) 
FROM [dbo].[ImportSessions] 
WHERE CAST([Created] AS DATE) = @dayCreated
")
				.AddDateTimeParameter("@dayCreated", DateTime.UtcNow.Date)
				.Execute();

		/// <summary>
		/// Shared by the three full-row queries; each of their SELECT lists must supply these five
		/// column names.
		/// </summary>
		private static ImportSession ParseImportSession(DbDataReader r) => new ImportSession
		{
			Id = r.GetInt32("Id"),
			Label = r.GetString("Label"),
			Description = r.GetString("Description"),
			Creator = r.GetString("Creator"),
			Created = r.GetDateTime("Created")
		};
	}
}
