/*
 * Reads and writes the EdaCaseListings table, one row per case, through a shared QueryExecutor,
 * using fluent chains of ReturnsX, WithText, parameter adds and Execute. Full-row queries select
 * the same column list and turn each row into an EdaCaseListing with ParseEdaCaseListing, so the
 * list and the parser must change together. The WorkPending and WorkPriority columns form a work
 * queue. Adding a case, or setting work pending on it, places it at the current highest priority
 * plus one; clearing its work sets its priority to zero; ReOrderWorkPriorities renumbers the
 * pending cases from 1. GetInfoOfAttachingCase is the only method that bypasses the executor,
 * reading a case's own database instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaData.Management;
namespace IXVARO.EdaRepository.Management
{
    /// <summary>
    /// A Repository that works with the EdaCaseListings Table
    /// </summary>
    internal sealed class EdaCaseListingRepository : IEdaCaseListingRepository
    {
        /// <summary>
        /// Column list shared by every full-row SELECT, with each column qualified by the ecl alias
        /// that those queries give the table. Column names come from nameof, so renaming an
        /// EdaCaseListing property also renames the column asked for in SQL. Pwd is written
        /// literally because it feeds EncryptedPassword. Each name here must match a name that
        /// ParseEdaCaseListing reads.
        /// </summary>
        const string EdaCaseListingColumnsAliased = 
$@"ecl.[{nameof(EdaCaseListing.Uuid)}], ecl.[{nameof(EdaCaseListing.Name)}], ecl.[{nameof(EdaCaseListing.HomeDir)}], ecl.[{nameof(EdaCaseListing.Description)}], ecl.[{nameof(EdaCaseListing.Client)}], ecl.[{nameof(EdaCaseListing.Matter)}], ecl.[{nameof(EdaCaseListing.LastOpened)}], ecl.[{nameof(EdaCaseListing.LastOpenedBy)}], ecl.[{nameof(EdaCaseListing.Server)}], 
ecl.[{nameof(EdaCaseListing.DatabaseName)}], ecl.[{nameof(EdaCaseListing.AuthMode)}], ecl.[{nameof(EdaCaseListing.Login)}], ecl.[Pwd], ecl.[{nameof(EdaCaseListing.Deleted)}], ecl.[{nameof(EdaCaseListing.Active)}], ecl.[{nameof(EdaCaseListing.DateInactive)}], ecl.[{nameof(EdaCaseListing.WorkPending)}], ecl.[{nameof(EdaCaseListing.WorkPriority)}], ecl.[{nameof(EdaCaseListing.WorkDesc)}], ecl.[{nameof(EdaCaseListing.WorkRules)}], ecl.[{nameof(EdaCaseListing.PropertiesEx)}], 
ecl.[{nameof(EdaCaseListing.Suspended)}], ecl.[{nameof(EdaCaseListing.SuspensionType)}], ecl.[{nameof(EdaCaseListing.SuspendedBy)}], ecl.[{nameof(EdaCaseListing.SuspendedOn)}], ecl.[{nameof(EdaCaseListing.Created)}], ecl.[{nameof(EdaCaseListing.Creator)}], ecl.[{nameof(EdaCaseListing.ClientId)}], ecl.[{nameof(EdaCaseListing.SchemaVersion)}] ";

        /// <summary>
        /// Executor for the repository's own database; every method except GetInfoOfAttachingCase
        /// runs its statement through it.
        /// </summary>
        readonly QueryExecutor Qex;
        internal EdaCaseListingRepository(QueryExecutor qex) 
        {
            Qex = qex;
        }

        /// <summary>
        /// Inserts a new case straight into the work queue: WorkPending is set to 1 and
        /// WorkPriority to one more than the current highest. On an empty table COALESCE turns the
        /// NULL maximum into 0, so the first case gets priority 1; if the highest is 7, the new
        /// case gets 8. LastOpened is not set here.
        /// </summary>
        public void AddNewCase(EdaCaseListing newCase)
        {
            Qex.ReturnsNothing()
                .WithText(
$@"
INSERT INTO [dbo].[EdaCaseListings]
       ([Server], [AuthMode], [Login], [Pwd], [DatabaseName], [Name], [Uuid], [HomeDir], [SchemaVersion], [Description], [Client], [ClientId], [Matter], [Active], [Created], [Creator], [WorkPending], [WorkPriority])
VALUES (@server,  @authMode,  @login,  @pwd,  @databaseName,  @name,  @uuid,  @homeDir,  @schemaVersion,  @description,  @client,  @clientId,  @matter,  @active,  @created,  @creator,   1, 
    (SELECT COALESCE(MAX([WorkPriority]), 0) FROM [dbo].[EdaCaseListings]) + 1
)
")
                .AddStringParameter("@server", newCase.Server)
                .AddIntParameter("@authMode", newCase.AuthMode)
                .AddStringParameter("@login", newCase.Login)
                .AddStringParameter("@pwd", newCase.EncryptedPassword)
                .AddStringParameter("@databaseName", newCase.DatabaseName)
                .AddStringParameter("@name", newCase.Name)
                .AddStringParameter("@uuid", newCase.Uuid)
                .AddStringParameter("@homeDir", newCase.HomeDir)
                .AddIntParameter("@schemaVersion", newCase.SchemaVersion)
                .AddStringParameter("@description", newCase.Description)
                .AddStringParameter("@client", newCase.Client)
                .AddIntNullableParameter("@clientId", newCase.ClientId)
                .AddStringParameter("@matter", newCase.Matter)
                .AddBoolParameter("@active", newCase.Active)
                .AddDateTimeNullableParameter("@created", newCase.Created)
                .AddStringParameter("@creator", newCase.Creator)
                .Execute();
        }

        /// <summary>
        /// Inserts an existing case without queuing it: WorkPending, WorkPriority, Created and
        /// Creator are not in the column list, and LastOpened is written as NULL. Apart from those
        /// columns, the values bound match AddNewCase.
        /// </summary>
        public void AttachCase(EdaCaseListing newCaseListing)
        {
            Qex.ReturnsNothing()
                .WithText(
$@"
INSERT INTO [dbo].[EdaCaseListings]
       ([Server], [AuthMode], [Login], [Pwd], [DatabaseName], [Name], [Uuid], [HomeDir], [SchemaVersion], [Description], [Client], [ClientId], [Matter], [Active], [LastOpened])
VALUES (@server,  @authMode,  @login,  @pwd,  @databaseName,  @name,  @uuid,  @homeDir,  @schemaVersion,  @description,  @client,  @clientId,  @matter,  @active,   NULL)
")
                .AddStringParameter("@server", newCaseListing.Server)
                .AddIntParameter("@authMode", newCaseListing.AuthMode)
                .AddStringParameter("@login", newCaseListing.Login)
                .AddStringParameter("@pwd", newCaseListing.EncryptedPassword)
                .AddStringParameter("@databaseName", newCaseListing.DatabaseName)
                .AddStringParameter("@name", newCaseListing.Name)
                .AddStringParameter("@uuid", newCaseListing.Uuid)
                .AddStringParameter("@homeDir", newCaseListing.HomeDir)
                .AddIntParameter("@schemaVersion", newCaseListing.SchemaVersion)
                .AddStringParameter("@description", newCaseListing.Description)
                .AddStringParameter("@client", newCaseListing.Client)
                .AddIntNullableParameter("@clientId", newCaseListing.ClientId)
                .AddStringParameter("@matter", newCaseListing.Matter)
                .AddBoolParameter("@active", newCaseListing.Active)
                .Execute();
        }

        /// <summary>
        /// EXISTS makes the scalar always 1 or 0, so "&gt; 0" turns it into a bool; an unknown uuid
        /// gives false.
        /// </summary>
        public bool CaseExists(string uuid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaCaseListings]
    WHERE [Uuid] = @uuid
) THEN 1 ELSE 0 END AS [CaseExists];
")
                .AddStringParameter("@uuid", uuid)
                .Execute() > 0;
        }

        /// <summary>
        /// Same 1-or-0 EXISTS pattern as CaseExists, but matched on Name, so it is true if any row
        /// carries the name.
        /// </summary>
        public bool CaseExistsByName(string name)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaCaseListings]
    WHERE [Name] = @name
) THEN 1 ELSE 0 END AS [CaseExists];
")
                .AddStringParameter("@name", name)
                .Execute() > 0;
        }

        public void DeleteCaseListings(IEnumerable<string> caseUuids)
        {
            // A null or empty list returns before any SQL runs, so no empty list parameter is ever
            // sent.
            if (caseUuids.IsNullOrEmpty())
                return;

            // The uuid list is passed as one list parameter and read as a table through its
            // [Value] column, so a single statement deletes every match; uuids with no row are
            // simply not matched.
            Qex.ReturnsNothing()
               .WithText(@"DELETE FROM [dbo].[EdaCaseListings] WHERE [Uuid] IN (SELECT [Value] FROM @uuids)")
               .AddStringListParameter("@uuids", caseUuids, 4000)
               .Execute();
        }

        /// <summary>
        /// Only rows with Active = 1; no ordering is requested, so row order is whatever the server
        /// returns.
        /// </summary>
        public ICollection<EdaCaseListing> GetActiveCaseListings()
        {
            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE [Active] = 1
")
                .Execute();
        }

        public ICollection<EdaCaseListing> GetAllCaseListings()
        {
            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
")
                .Execute();
        }

        /// <summary>
        /// Builds the work list for one service: cases with work pending that are not suspended and
        /// have no active blacklist row for this serviceUid. A blacklist row for another service
        /// does not exclude the case. Rows are sorted by ascending WorkPriority, so priority 1
        /// comes before 2.
        /// </summary>
        public ICollection<EdaCaseListing> GetAnalyzerServiceListings(string serviceUid)
        {
            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE ecl.[WorkPending] = 1 AND ecl.[Suspended] = 0 
    AND ecl.[Uuid] NOT IN (SELECT [CaseUuid] FROM [dbo].[EdaCaseBlackListings] WHERE [Active] = 1 AND [ServiceUid] = @serviceUid)
ORDER BY ecl.[WorkPriority]
")
                .AddStringParameter("@serviceUid", serviceUid)
                .Execute();
        }

        /// <summary>
        /// Returns only the name, uuid and client columns for a client's cases, oldest LastOpened
        /// first. The local parser reads exactly the four selected columns, by the same nameof
        /// names used in the SELECT.
        /// </summary>
        public ICollection<CaseClientIdentificationInfo> GetCaseClientInfoByClientId(int clientId)
        {
            static CaseClientIdentificationInfo ParseCaseClientIdentificationInfo(DbDataReader r) => new CaseClientIdentificationInfo()
            {
                Name = r.GetString(nameof(CaseClientIdentificationInfo.Name)),
                Uuid = r.GetString(nameof(CaseClientIdentificationInfo.Uuid)),
                ClientId = r.GetInt32Nullable(nameof(CaseClientIdentificationInfo.ClientId)),
                Client = r.GetString(nameof(CaseClientIdentificationInfo.Client))
            };

            return Qex.ReturnsCollection<CaseClientIdentificationInfo>(ParseCaseClientIdentificationInfo)
                .WithText(
$@"
SELECT [{nameof(CaseClientIdentificationInfo.Name)}], [{nameof(CaseClientIdentificationInfo.Uuid)}], [{nameof(CaseClientIdentificationInfo.ClientId)}], [{nameof(CaseClientIdentificationInfo.Client)}]
FROM [dbo].[EdaCaseListings]
WHERE [{nameof(CaseClientIdentificationInfo.ClientId)}] = @clientId
ORDER BY [LastOpened]
")
                .AddIntParameter("@clientId", clientId)
                .Execute();
        }

        /// <summary>
        /// Lighter variant of GetCaseClientInfoByClientId that returns only name and uuid. It
        /// filters on the same ClientId column, named here through CaseClientIdentificationInfo.
        /// </summary>
        public ICollection<CaseIdentificationInfo> GetCaseInfoByClientId(int clientId)
        {
            static CaseIdentificationInfo ParseCaseIdentificationInfo(DbDataReader r) => new CaseIdentificationInfo()
            {
                Name = r.GetString(nameof(CaseIdentificationInfo.Name)),
                Uuid = r.GetString(nameof(CaseIdentificationInfo.Uuid)),
            };

            return Qex.ReturnsCollection<CaseIdentificationInfo>(ParseCaseIdentificationInfo)
                .WithText(
$@"
SELECT [{nameof(CaseIdentificationInfo.Name)}], [{nameof(CaseIdentificationInfo.Uuid)}]
FROM [dbo].[EdaCaseListings]
WHERE [{nameof(CaseClientIdentificationInfo.ClientId)}] = @clientId
ORDER BY [LastOpened]
")
                .AddIntParameter("@clientId", clientId)
                .Execute();
        }

        /// <summary>
        /// Uses the scalar form with the full-row parser, so a single listing comes back for the
        /// name.
        /// </summary>
        public EdaCaseListing GetCaseListingByName(string name)
        {
            return Qex.ReturnsScalar<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE ecl.[Name] = @name
")
                .AddStringParameter("@name", name)
                .Execute();
        }

        public EdaCaseListing GetCaseListingByUuid(string uuid)
        {
            return Qex.ReturnsScalar<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE ecl.[Uuid] = @uuid
")
                .AddStringParameter("@uuid", uuid)
                .Execute();
        }

        /// <summary>
        /// A null or empty list returns a new empty list without querying. Otherwise the inner join
        /// against the list parameter keeps only listings whose Uuid is in it; uuids with no row
        /// are dropped.
        /// </summary>
        public ICollection<EdaCaseListing> GetCaseListingsByUuids(IEnumerable<string> uuids)
        {
            if (uuids.IsNullOrEmpty())
                return new List<EdaCaseListing>();

            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
INNER JOIN @uuids ids ON ids.[Value] = ecl.[Uuid]
")
                .AddStringListParameter("@uuids", uuids, 4000)
                .Execute();
        }

        /// <summary>
        /// Two inner joins filter the rows: the case must have an EdaCaseUsers row for userId, and
        /// its ClientId must be in userClientIds. Cases with a NULL ClientId, or an empty id list,
        /// therefore yield no rows.
        /// </summary>
        public ICollection<EdaCaseListing> GetCaseListingsForUserAndClients(Guid userId, IEnumerable<int> userClientIds)
        {
            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
INNER JOIN [dbo].[EdaCaseUsers] ecu ON ecu.[CaseUuid] = ecl.[Uuid]
INNER JOIN @userClientIds ids ON ids.[Value] = ecl.[ClientId]
WHERE ecu.[UserId] = @userId 
")
                .AddGuidParameter("@userId", userId)
                .AddIntListParameter("@userClientIds", userClientIds)
                .Execute();
        }

        /// <summary>
        /// Selects by Name with the same full-row columns as GetCaseListingByName.
        /// </summary>
        public EdaCaseListing GetCaseListingWithoutNonTICasesByName(string name)
        {
            return Qex.ReturnsScalar<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE [Name] = @name
")
                .AddStringParameter("@name", name)
                .Execute();
        }

        /// <summary>
        /// Selects by Uuid with the same full-row columns as GetCaseListingByUuid.
        /// </summary>
        public EdaCaseListing GetCaseListingWithoutNonTICasesByUuid(string caseUuid)
        {
            return Qex.ReturnsScalar<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE [Uuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Reads from CaseListStatus_View with NOLOCK, so the rows can include uncommitted changes.
        /// Uuid is copied from the caseId argument rather than read from the row. DateTime.MinValue
        /// and 0 are passed as fallbacks for Last Accessed and WorkPriority.
        /// </summary>
        public ICollection<EdaCaseListStatusInfo> GetCaseListStatusInfo(string caseId)
        {
            return Qex.ReturnsCollection(new ResultParser<EdaCaseListStatusInfo>(r => new EdaCaseListStatusInfo()
            {
                Uuid = caseId,
                Name = r.GetString("Name"),
                HomeDir = r.GetString("HomeDir"),
                LastAccessed = r.GetDateTime("Last Accessed", DateTime.MinValue),
                WorkPending = r.GetBoolean("WorkPending"),
                WorkPriority = r.GetInt32("WorkPriority", 0),
                Status = r.GetString("Status"),
            }))
                .WithText(
@"
SELECT [Name], [HomeDir], [Last Accessed], [WorkPending], [WorkPriority], [Status]
FROM [dbo].[CaseListStatus_View] WITH (NOLOCK)
WHERE [Uuid] = @caseId
")
                .AddStringParameter("@caseId", caseId)
                .Execute();
        }

        /// <summary>
        /// The LEFT JOIN keeps cases that have no active blacklist row, whose bl columns are then
        /// NULL. The OR therefore selects a case if it has work pending or if an active blacklist
        /// row exists for it. Results are sorted by ascending WorkPriority.
        /// </summary>
        public IEnumerable<EdaCaseListing> GetCasesBlacklistedOrWithWorkPending()
        {
            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
LEFT JOIN [dbo].[EdaCaseBlackListings] bl ON bl.[CaseUuid] = ecl.[Uuid] AND bl.[Active] = 1
WHERE ecl.[WorkPending] = 1 OR bl.[Active] = 1
ORDER BY ecl.[WorkPriority]
")
                .Execute();
        }

        public ICollection<EdaCaseListing> GetCasesForClient(int clientId)
        {
            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE ecl.[ClientId] = @clientId
")
                .AddIntParameter("@clientId", clientId)
                .Execute();
        }

        /// <summary>
        /// Every case with WorkPending = 1, whatever its suspension or blacklist state, in no
        /// requested order.
        /// </summary>
        public ICollection<EdaCaseListing> GetCasesWithWorkPending()
        {
            return Qex.ReturnsCollection<EdaCaseListing>(ParseEdaCaseListing)
                .WithText(
$@"
SELECT {EdaCaseListingColumnsAliased}
FROM [dbo].[EdaCaseListings] ecl
WHERE ecl.[WorkPending] = 1
")
                .Execute();
        }

        /// <summary>
        /// The inner join to EdaClients means a case with no ClientId, or no matching client,
        /// returns no row. In that case "?? string.Empty" still yields an empty string, and the
        /// parser also maps a NULL Name to empty.
        /// </summary>
        public string GetClientName(string caseUuid)
        {
            return Qex.ReturnsScalar(new ResultParser<string>(r => r.GetString("Name", string.Empty)))
                .WithText(
@"
SELECT ec.[Name]
FROM [dbo].[EdaCaseListings] ecl
INNER JOIN [dbo].[EdaClients] ec ON ecl.[ClientId] = ec.[Id]
WHERE ecl.[Uuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute() ?? string.Empty;
        }

        /// <summary>
        /// Opens its own connection from caseDbConnectionString instead of using Qex, and reads the
        /// Uuid and Name properties from that case database's CaseProperties table.
        /// </summary>
        public CaseListingIdentificationInfo GetInfoOfAttachingCase(string caseDbConnectionString)
        {
            var info = QueryStart.WithDatabase(new DbConnector(caseDbConnectionString))
                .ReturnsCollection(new ResultParser<(string Name, string Value)>(r => (Name: r.GetString("Name"), Value: r.GetString("Value"))))
                .WithText("SELECT [Name], [Value] FROM [dbo].[CaseProperties] WHERE [Name] IN ('Uuid', 'Name')")
                .Execute();

            // Both values start empty, so a property missing from CaseProperties comes back as an
            // empty string. If a name appears twice, the later row overwrites the earlier one.
            string uuid = string.Empty, name = string.Empty;
            foreach (var item in info)
            {
                switch (item.Name)
                {
                    case "Uuid": uuid = item.Value; break;
                    case "Name": name = item.Value; break;
                }
            }
            return new CaseListingIdentificationInfo()
            {
                CaseName = name,
                CaseUuid = uuid
            };
        }

        /// <summary>
        /// Scalar read of a single column with no parser; only Name is selected for the given uuid.
        /// </summary>
        public string GetNameOfCase(string uuid)
        {
            return Qex.ReturnsScalar<string>()
                .WithText(
@"
SELECT [Name]
FROM [dbo].[EdaCaseListings] 
WHERE [Uuid] = @uuid
")
                .AddStringParameter("@uuid", uuid)
                .Execute();
        }

        /// <summary>
        /// Reads case names from tblCases rather than EdaCaseListings. Rows whose ProcessingEngine
        /// is NULL fail the &lt;&gt; test and are not returned.
        /// </summary>
        public ICollection<string> GetNonTiIxvaroCases()
        {
            return Qex.ReturnsCollection<string>()
                .WithText(
@"
SELECT [CaseName]
FROM tblCases
WHERE [ProcessingEngine] <> 2
")
                .Execute();
        }

        /// <summary>
        /// True only when the case exists and has Suspended = 1; an unknown uuid gives false.
        /// </summary>
        public bool IsCaseSuspended(string caseUuid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaCaseListings]
    WHERE [Uuid] = @caseUuid AND [Suspended] = 1
) THEN 1 ELSE 0 END AS [IsSuspended];
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute() > 0;
        }

        /// <summary>
        /// True only when the case exists and has WorkPending = 1; an unknown uuid gives false.
        /// </summary>
        public bool IsWorkPendingForCase(string caseUuid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaCaseListings]
    WHERE [Uuid] = @caseUuid AND [WorkPending] = 1
) THEN 1 ELSE 0 END AS [WorkPending];
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute() > 0;
        }

        /// <summary>
        /// Compacts the queue. ROW_NUMBER over the pending cases, ordered by current WorkPriority
        /// and then newest Created first for ties, gives them 1..n. For example, pending priorities
        /// 4, 9, 9 become 1, 2, 3, where the newer of the two 9s takes 2. The second statement then
        /// sets WorkPriority to 0 for every case with WorkPending = 0.
        /// </summary>
        public void ReOrderWorkPriorities()
        {
            Qex.ReturnsNothing()
               .WithText(
@"
UPDATE [dbo].[EdaCaseListings] 
SET [WorkPriority]=[PrioritizedEdaCaseListings].[DefaultPriority]
FROM 
(
	SELECT [Uuid],ROW_NUMBER() 
    OVER (ORDER BY WorkPriority,Created DESC) AS [DefaultPriority] 
    FROM [dbo].[EdaCaseListings] WHERE WorkPending =1
) [PrioritizedEdaCaseListings]
INNER JOIN [dbo].[EdaCaseListings] ON
	[PrioritizedEdaCaseListings].[Uuid]=[dbo].[EdaCaseListings].[Uuid];
UPDATE [dbo].[EdaCaseListings] SET [WorkPriority]=0 WHERE [WorkPending]=0;
")
               .Execute();
        }

        /// <summary>
        /// Setting pending places the case at the highest priority plus one, but only if it is not
        /// already pending or has priority 0, so a case already queued keeps its place. For
        /// example, with a highest priority of 5, an idle case gets 6. Clearing always sets both
        /// WorkPending and WorkPriority to 0.
        /// </summary>
        public void SetWorkPendingState(string uuid, bool newState)
        {
            Qex.ReturnsNothing()
                .WithText(newState ?
@"
UPDATE [dbo].[EdaCaseListings]
SET [WorkPending] = 1, [WorkPriority] = (SELECT COALESCE(MAX([WorkPriority]), 0) FROM [dbo].[EdaCaseListings]) + 1
WHERE [Uuid] = @caseUuid AND ([WorkPending] = 0 OR [WorkPriority] = 0)
"
:
@"
UPDATE [dbo].[EdaCaseListings]
SET [WorkPending] = 0, [WorkPriority] = 0
WHERE [Uuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", uuid)
                .Execute();
        }

        /// <summary>
        /// Records the suspending user and time from the calling process (Environment.UserName and
        /// UTC now), not from the database server.
        /// </summary>
        public void SuspendCase(string caseUuid)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
UPDATE [dbo].[EdaCaseListings]
SET [Suspended] = 1, [SuspendedBy] = @name, [SuspendedOn] = @suspendedTime
WHERE [Uuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .AddStringParameter("@name", Environment.UserName)
                .AddDateTimeParameter("@suspendedTime", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Clears all three suspension columns, with SuspendedBy set to an empty string rather than
        /// NULL, and sets WorkPending to 1. WorkPriority is left unchanged.
        /// </summary>
        public void UnSuspendCase(string caseUuid)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
UPDATE [dbo].[EdaCaseListings]
SET [Suspended] = 0, [SuspendedBy] = '', [SuspendedOn] = NULL, [WorkPending] = 1
WHERE [Uuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Overwrites the descriptive and connection columns for the uuid. Name, SchemaVersion,
        /// work, suspension and timestamp columns are not touched.
        /// </summary>
        public void UpdateCaseListingSettings(EdaCaseListing updatedCaseListing)
        {
            Qex.ReturnsNothing()
                .WithText(
$@"
UPDATE [dbo].[EdaCaseListings] 
SET [Description] = @description, [Client] = @client, [ClientId] = @clientId, [Active] = @isActive, [Matter] = @matter, [HomeDir] = @homeDir,
    [Server] = @server, [AuthMode] = @authMode, [Login] = @login, [Pwd] = @pwd, [DatabaseName] = @databaseName
WHERE [Uuid] = @uuid
")
                .AddStringParameter("@uuid", updatedCaseListing.Uuid)
                .AddStringParameter("@description", updatedCaseListing.Description)
                .AddStringParameter("@client", updatedCaseListing.Client)
                .AddIntNullableParameter("@clientId", updatedCaseListing.ClientId)
                .AddBoolParameter("@isActive", updatedCaseListing.Active)
                .AddStringParameter("@matter", updatedCaseListing.Matter)
                .AddStringParameter("@homeDir", updatedCaseListing.HomeDir)
                .AddStringParameter("@server", updatedCaseListing.Server)
                .AddIntParameter("@authMode", updatedCaseListing.AuthMode)
                .AddStringParameter("@login", updatedCaseListing.Login)
                .AddStringParameter("@pwd", updatedCaseListing.EncryptedPassword)
                .AddStringParameter("@databaseName", updatedCaseListing.DatabaseName)
                .Execute();
        }

        /// <summary>
        /// Narrower overload that updates only Description, Client, ClientId and Active.
        /// </summary>
        public void UpdateCaseListingSettings(string uuid, string description, string client, int? clientId, bool isActive)
        {
            Qex.ReturnsNothing()
               .WithText(
@"
UPDATE [dbo].[EdaCaseListings] 
SET [Description] = @description, [Client] = @client, [ClientId] = @clientId, [Active] = @isActive
WHERE [Uuid] = @uuid
")
               .AddStringParameter("@uuid", uuid)
               .AddStringParameter("@description", description)
               .AddStringParameter("@client", client)
               .AddIntNullableParameter("@clientId", clientId)
               .AddBoolParameter("@isActive", isActive)
               .Execute();
        }

        /// <summary>
        /// Takes the time from the database server's UTC clock (GETUTCDATE); LastOpenedBy is not
        /// set here.
        /// </summary>
        public void UpdateLastOpened(string caseUuid)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
UPDATE [dbo].[EdaCaseListings] 
SET [LastOpened] = GETUTCDATE() 
WHERE [Uuid] = @uuid
")
                .AddStringParameter("@uuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Writes the given version for the uuid as-is, with no comparison against the stored
        /// value.
        /// </summary>
        public void UpdateSchemaVersion(string caseUuid, int schemaVersion)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
UPDATE [dbo].[EdaCaseListings] 
SET [SchemaVersion] = @SchemaVersion 
WHERE [Uuid] = @uuid
")
                .AddStringParameter("@uuid", caseUuid)
                .AddIntParameter("@SchemaVersion", schemaVersion)
                .Execute();
        }

        /// <summary>
        /// Returns false at once for a null or empty map. Otherwise it reads the stored priorities
        /// of the listed uuids and updates only the ones that differ.
        /// </summary>
        public bool UpdateWorkPriorities(IDictionary<string, int> newPriorities)
        {
            if (newPriorities.IsNullOrEmpty())
                return false;

            // The join drops keys that have no row, so only existing cases are compared.
            var casePrioritiesInDb = Qex.ReturnsCollection(new ResultParser<(string Uuid, int WorkPriority)>(r => (Uuid: r.GetString("Uuid"), WorkPriority: r.GetInt32("WorkPriority"))))
                .WithText(
@"
SELECT [Uuid], [WorkPriority]
FROM [dbo].[EdaCaseListings] ecl
INNER JOIN @uuids ids ON ids.[Value] = ecl.[Uuid]
")
                .AddStringListParameter("@uuids", newPriorities.Keys, 4000)
                .Execute();

            bool anyUpdates = false;
            // Loops over the database rows rather than the map keys, so each UPDATE targets a case
            // known to exist. Each changed case gets its own UPDATE statement. For example, given
            // {A:1, B:2} with stored A=1 and B=5, only B is updated, to 2, and the method returns
            // true.
            foreach (var (Uuid, WorkPriority) in casePrioritiesInDb)
            {
                int newPriority = newPriorities[Uuid];
                if (WorkPriority != newPriority)
                {
                    anyUpdates = true;
                    Qex.ReturnsNothing()
                       .WithText(
@"
UPDATE [dbo].[EdaCaseListings]
SET [WorkPriority] = @workPriority
WHERE [Uuid] = @caseUuid
")
                       .AddStringParameter("@caseUuid", Uuid)
                       .AddIntParameter("@workPriority", newPriority)
                       .Execute();
                }
            }
            return anyUpdates;
        }

        /// <summary>
        /// Builds an EdaCaseListing from one row, reading columns by the same nameof names used in
        /// EdaCaseListingColumnsAliased. Pwd fills EncryptedPassword. Columns that may be NULL (the
        /// dates and ClientId) use the Nullable readers, which map NULL to null.
        /// </summary>
        private static EdaCaseListing ParseEdaCaseListing(DbDataReader r) => new EdaCaseListing()
        {
            Uuid = r.GetString(nameof(EdaCaseListing.Uuid)),
            Name = r.GetString(nameof(EdaCaseListing.Name)),
            HomeDir = r.GetString(nameof(EdaCaseListing.HomeDir)),
            Description = r.GetString(nameof(EdaCaseListing.Description)),
            Client = r.GetString(nameof(EdaCaseListing.Client)),
            Matter = r.GetString(nameof(EdaCaseListing.Matter)),
            LastOpened = r.GetDateTimeNullable(nameof(EdaCaseListing.LastOpened)),
            LastOpenedBy = r.GetString(nameof(EdaCaseListing.LastOpenedBy)),
            Server = r.GetString(nameof(EdaCaseListing.Server)),
            DatabaseName = r.GetString(nameof(EdaCaseListing.DatabaseName)),
            AuthMode = r.GetInt32(nameof(EdaCaseListing.AuthMode)),
            Login = r.GetString(nameof(EdaCaseListing.Login)),
            EncryptedPassword = r.GetString("Pwd"),
            Deleted = r.GetBoolean(nameof(EdaCaseListing.Deleted)),
            Active = r.GetBoolean(nameof(EdaCaseListing.Active)),
            DateInactive = r.GetDateTimeNullable(nameof(EdaCaseListing.DateInactive)),
            WorkPending = r.GetBoolean(nameof(EdaCaseListing.WorkPending)),
            WorkPriority = r.GetInt32(nameof(EdaCaseListing.WorkPriority)),
            WorkDesc = r.GetString(nameof(EdaCaseListing.WorkDesc)),
            WorkRules = r.GetString(nameof(EdaCaseListing.WorkRules)),
            PropertiesEx = r.GetString(nameof(EdaCaseListing.PropertiesEx)),
            Suspended = r.GetBoolean(nameof(EdaCaseListing.Suspended)),
            SuspensionType = r.GetInt32(nameof(EdaCaseListing.SuspensionType)),
            SuspendedBy = r.GetString(nameof(EdaCaseListing.SuspendedBy)),
            SuspendedOn = r.GetDateTimeNullable(nameof(EdaCaseListing.SuspendedOn)),
            Created = r.GetDateTimeNullable(nameof(EdaCaseListing.Created)),
            Creator = r.GetString(nameof(EdaCaseListing.Creator)),
            ClientId = r.GetInt32Nullable(nameof(EdaCaseListing.ClientId)),
            SchemaVersion = r.GetInt32(nameof(EdaCaseListing.SchemaVersion))
        };
    }
}
