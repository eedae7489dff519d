/*
 * Reads and writes the clients table and the two tables that link users to clients and users to
 * cases, all through one injected QueryExecutor. Each public method builds one parameterised SQL
 * command on that executor: it picks the result shape (nothing, a scalar or a collection), sets
 * the text, adds parameters and executes. The three private parse methods turn returned rows into
 * entities by reading columns by name, so each SELECT or OUTPUT list must name the columns they
 * read. When a list argument is empty, no command using it as a table parameter is run.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Management;
using System.Data.Common;

namespace IXVARO.EdaRepository.Management
{
    internal sealed class EdaClientsRepository: IEdaClientsRepository
    {
        /// <summary>
        /// The single executor shared by every method; nothing else is kept between calls.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal EdaClientsRepository(QueryExecutor qex) 
        {
            Qex = qex;
        }

        /// <summary>
        /// Returns the identity of the new row, read back through OUTPUT INSERTED.[Id] as the
        /// scalar result.
        /// </summary>
        public int AddCaseUser(EdaCaseUser newUser)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
INSERT INTO [dbo].[EdaCaseUsers]
       ([UserId], [CaseUuid])
OUTPUT INSERTED.[Id]
VALUES (@userId,  @caseUuid)
")
                .AddGuidParameter("@userId",   newUser.UserId)
                .AddStringParameter("@caseUuid", newUser.CaseUuid)
                .Execute();
        }

        /// <summary>
        /// Inserts only when the pair is missing, so calling it twice for the same user and client
        /// leaves one row.
        /// </summary>
        public void AssignUserToClient(Guid userId, int clientId)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
BEGIN
    IF NOT EXISTS (SELECT * FROM [dbo].[EdaClientUsers] WHERE [UserId] = @userId AND [ClientId] = @clientId)
    BEGIN
        INSERT INTO [dbo].[EdaClientUsers] 
               ([UserId], [ClientId])
        VALUES (@userId,  @clientId)
    END
END
")
                .AddGuidParameter("@userId",   userId)
                .AddIntParameter ("@clientId", clientId)
                .Execute();
        }

        /// <summary>
        /// The CASE expression always yields one row holding 0 or 1, so the scalar read never meets
        /// an empty result; 1 maps to true.
        /// </summary>
        public bool CaseUserExists(Guid caseUserId, string caseUuid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(
@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaCaseUsers]
    WHERE [CaseUuid] = @caseUuid AND [UserId] = @caseUserId
) THEN 1 ELSE 0 END AS [UserExists];
")
                .AddGuidParameter("@caseUserId", caseUserId)
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute() > 0;
        }

        /// <summary>
        /// Removes every case link for the user, whatever client the case belongs to.
        /// </summary>
        public void ClearAllCasesForUser(Guid userId)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaCaseUsers]
WHERE [UserId] = @userId
")
                .AddGuidParameter("@userId", userId)
                .Execute();
        }

        /// <summary>
        /// Deletes the user's case links whose case listing belongs to a client not in
        /// currentClientIds. For example, with clients [2, 5], a case listed under client 7 is
        /// unlinked, while one under client 5 is kept, as is any case with no listing row. The
        /// early return matters: with an empty list, NOT IN would match every listing and unlink
        /// all of the user's listed cases.
        /// </summary>
        public void ClearOrphanedCasesForClients(Guid userId, IEnumerable<int> currentClientIds)
        {
            if (currentClientIds.IsNullOrEmpty())
                return;

            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaCaseUsers]
WHERE [UserId] = @userId AND [CaseUuid] IN (
        SELECT ecl.[Uuid]
        FROM [dbo].[EdaCaseListings] ecl
        WHERE ecl.[ClientId] NOT IN (SELECT [Value] FROM @currentClientIds)
    )
")
                .AddGuidParameter("@userId", userId)
                .AddIntListParameter("@currentClientIds", currentClientIds)
                .Execute();
        }

        /// <summary>
        /// Runs the same delete as ClearAllCasesForUser.
        /// </summary>
        public void DeleteCaseUser(Guid userId)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaCaseUsers]
WHERE [UserId] = @userId
")
                .AddGuidParameter("@userId", userId)
                .Execute();
        }

        public void DeleteCaseUsersForCase(string caseUuid)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaCaseUsers]
WHERE [CaseUuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Keeps the case links of users assigned to clientId and deletes the case's other links.
        /// For example, if users A and B are linked to the case and only A is in EdaClientUsers for
        /// the client, only B's row goes.
        /// </summary>
        public void DeleteCaseUsersForCaseAndClient(string caseUuid, int clientId)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaCaseUsers]
WHERE [CaseUuid] = @caseUuid AND [UserId] NOT IN (
    SELECT [UserId]
    FROM [dbo].[EdaClientUsers]
    WHERE [ClientId] = @clientId
    )
")
                .AddStringParameter("@caseUuid", caseUuid)
                .AddIntParameter("@clientId", clientId)
                .Execute();
        }

        /// <summary>
        /// With no UUIDs there is nothing to delete, so no command is sent.
        /// </summary>
        public void DeleteCaseUsersForCases(IEnumerable<string> caseUuids)
        {
            if (caseUuids.IsNullOrEmpty())
                return;

            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaCaseUsers]
WHERE [CaseUuid] IN (SELECT [Value] FROM @caseUuids)
")
                .AddStringListParameter("@caseUuids", caseUuids, 4000)
                .Execute();
        }

        public void DeleteClientUsersForUserId(Guid userId)
        {
            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaClientUsers] 
WHERE [UserId] = @userId
")
                .AddGuidParameter("@userId", userId)
                .Execute();
        }

        /// <summary>
        /// Without the extra clause, this deletes all of the user's client links.
        /// </summary>
        public void DeleteFromClientUsers(Guid userId, IEnumerable<int> clientIdsToIgnore)
        {
            var sqlText = 
@"
DELETE FROM [dbo].[EdaClientUsers] 
WHERE [UserId] = @userId 
";
            // Set only when the NOT IN clause is appended, so the table parameter is added exactly
            // when the SQL refers to it.
            bool includeParameter = false;
            if (!clientIdsToIgnore.IsNullOrEmpty())
            {
                // Empty clientIdsToIgnore would delete all edaClientUsers with the userId passed in, so ignore it and handle specific values in the list
                if (clientIdsToIgnore.Any(c => c != 0))
                {
                    sqlText += " AND [ClientId] NOT IN (SELECT [Value] FROM @clientIdsToIgnore)";
                    includeParameter = true;
                }
            }

            Qex.ReturnsNothing()
                .WithText(sqlText)
                .AddGuidParameter("@userId", userId)
                .If(includeParameter, q =>
                {
                    q.AddIntListParameter("@clientIdsToIgnore", clientIdsToIgnore);
                })
                .Execute();
        }

        /// <summary>
        /// Deletes only the named users' links to this one client; their links to other clients
        /// stay.
        /// </summary>
        public void DeleteUsersFromClient(IEnumerable<Guid> userIds, int clientId)
        {
            if (userIds.IsNullOrEmpty())
                return;

            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaClientUsers] 
WHERE [ClientId] = @clientId AND [UserId] IN (SELECT [Value] FROM @userIds)
")
                .AddIntParameter("@clientId", clientId)
                .AddGuidListParameter("@userIds", userIds)
                .Execute();
        }

        public ICollection<EdaClient> GetAllEdaClients()
        {
            return Qex.ReturnsCollection(ParseEdaClient)
                .WithText("SELECT [Id], [Name] FROM [dbo].[EdaClients]")
                .Execute();
        }

        public ICollection<EdaCaseUser> GetCaseUsersForCase(string caseUuid)
        {
            return Qex.ReturnsCollection(ParseEdaCaseUser)
                .WithText(
@"
SELECT [Id], [UserId], [CaseUuid]
FROM [dbo].[EdaCaseUsers]
WHERE [CaseUuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        public ICollection<EdaCaseUser> GetCaseUsersForUserId(Guid userId)
        {
            return Qex.ReturnsCollection(ParseEdaCaseUser)
                .WithText(
@"
SELECT [Id], [UserId], [CaseUuid]
FROM [dbo].[EdaCaseUsers]
WHERE [UserId] = @userId
")
                .AddGuidParameter("@userId", userId)
                .Execute();
        }

        /// <summary>
        /// One row at most is expected because the lookup is by Id; the nullable return type covers
        /// a missing client.
        /// </summary>
        public EdaClient? GetClientById(int clientId)
        {
            return Qex.ReturnsScalar(ParseEdaClient)
                .WithText(
@"
SELECT [Id], [Name]
FROM [dbo].[EdaClients]
WHERE [Id] = @id
")
                .AddIntParameter("@id", clientId)
                .Execute();
        }

        public EdaClient? GetClientByName(string clientName)
        {
            return Qex.ReturnsScalar(ParseEdaClient)
                .WithText(
@"
SELECT [Id], [Name]
FROM [dbo].[EdaClients]
WHERE [Name] = @name
")
                .AddStringParameter("@name", clientName)
                .Execute();
        }

        /// <summary>
        /// Looks the name up first and inserts only when nothing matched and creation was asked
        /// for. The OUTPUT clause returns the new Id and Name, so ParseEdaClient can build the
        /// result without a second read. When createIfNotExists is false, the lookup result is
        /// returned as is, possibly null.
        /// </summary>
        public EdaClient? GetClientByName(string clientName, bool createIfNotExists)
        {
            var client = GetClientByName(clientName);

            if (createIfNotExists && client is null)
            {
                client = Qex.ReturnsScalar(ParseEdaClient)
                    .WithText(
@"
INSERT INTO [dbo].[EdaClients] ([Name])
OUTPUT INSERTED.[Id], INSERTED.[Name]
VALUES (@name)
")
                    .AddStringParameter("@name", clientName)
                    .Execute();
            }

            return client;
        }

        public ICollection<EdaClient> GetClientsByIds(IEnumerable<int>? clientIds)
        {
            // An empty input gives an empty collection without a query.
            if (clientIds.IsNullOrEmpty())
                return [];

            // The inner join with the table parameter returns only clients whose Id appears in the
            // list. Ids with no matching client are simply absent from the result.
            return Qex.ReturnsCollection(ParseEdaClient)
                .WithText(
@"
SELECT [Id], [Name] 
FROM [dbo].[EdaClients] ec
INNER JOIN @clientIds ids ON ids.[Value] = ec.[Id]
")
                .AddIntListParameter("@clientIds", clientIds)
                .Execute();
        }

        /// <summary>
        /// The join yields one client per EdaClientUsers row held by the user.
        /// </summary>
        public ICollection<EdaClient> GetClientsByUserId(Guid userId)
        {
            return Qex.ReturnsCollection(ParseEdaClient)
                .WithText(
@"
SELECT ec.[Id], ec.[Name]
FROM [dbo].[EdaClientUsers] ecu
INNER JOIN [dbo].[EdaClients] ec ON ec.[Id] = ecu.[ClientId]
WHERE ecu.[UserId] = @userId
")
                .AddGuidParameter("@userId", userId)
                .Execute();
        }

        public ICollection<EdaClientUser> GetClientUsersByUserIds(IEnumerable<Guid>? userIds)
        {
            if (userIds.IsNullOrEmpty())
                return [];
            
            return Qex.ReturnsCollection(ParseEdaClientUser)
                .WithText(
@"
SELECT ecu.[Id], ecu.[ClientId], ecu.[UserId]
FROM [dbo].[EdaClientUsers] ecu
INNER JOIN @userIds ids ON ids.[Value] = ecu.[UserId]
")
                .AddGuidListParameter("@userIds", userIds)
                .Execute();
        }

        public ICollection<EdaClientUser> GetClientUsersForClientId(int clientId)
        {
            return Qex.ReturnsCollection(ParseEdaClientUser)
                .WithText(
@"
SELECT [Id], [ClientId], [UserId]
FROM [dbo].[EdaClientUsers]
WHERE [ClientId] = @clientId
")
                .AddIntParameter("@clientId", clientId)
                .Execute();
        }

        /// <summary>
        /// Both lists must have entries; the delete removes every pairing of a listed user with a
        /// listed case.
        /// </summary>
        public void RemoveUsersFromCase(IEnumerable<Guid> userIds, IEnumerable<string> caseUuids)
        {
            if (userIds.IsEmpty() || caseUuids.IsNullOrEmpty())
                return;

            Qex.ReturnsNothing()
                .WithText(
@"
DELETE FROM [dbo].[EdaCaseUsers]
WHERE [CaseUuid] IN (SELECT [Value] FROM @caseUuids) 
    AND [UserId] IN (SELECT [Value] FROM @userIds)
")
                .AddGuidListParameter("@userIds", userIds)
                .AddStringListParameter("@caseUuids", caseUuids, 4000)
                .Execute();
        }

        /// <summary>
        /// Column names here must match the SELECT lists in GetCaseUsersForCase and
        /// GetCaseUsersForUserId.
        /// </summary>
        private static EdaCaseUser ParseEdaCaseUser(DbDataReader r)
        {
            return new EdaCaseUser()
            {
                Id       = r.GetInt32("Id"),
                UserId   = r.GetGuid("UserId"),
                CaseUuid = r.GetString("CaseUuid")
            };
        }

        /// <summary>
        /// Shared by plain SELECTs and by the insert's OUTPUT list in GetClientByName, so both must
        /// expose Id and Name.
        /// </summary>
        private static EdaClient ParseEdaClient(DbDataReader r)
        {
            return new EdaClient()
            {
                Id   = r.GetInt32("Id"),
                Name = r.GetString("Name")
            };
        }

        private static EdaClientUser ParseEdaClientUser(DbDataReader r)
        {
            return new()
            {
                Id       = r.GetInt32("Id"),
                ClientId = r.GetInt32("ClientId"),
                UserId   = r.GetGuid("UserId")
            };
        }
    }
}
