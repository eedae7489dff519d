/*
 * Records, queries and deactivates case blacklist rows in the EdaCaseBlackListings table, each row
 * tied to one service and one case. Every method runs one parameterized SQL statement through the
 * shared QueryExecutor. Rows are never deleted here: un-blacklisting clears Active, so the rows
 * are still listed afterwards.
 */
using System.Collections.Generic;
using System.Data.Common;

using VELMELIA.GenUtils.Sql;

using IXVARO.EdaData.Management;

namespace IXVARO.EdaRepository.Management
{
    internal sealed class EdaCaseBlacklistRepository : IEdaCaseBlacklistRepository
    {
        private readonly QueryExecutor Qex;

        internal EdaCaseBlacklistRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Returns every row for the case, active or not and from any service.
        /// </summary>
        public ICollection<EdaCaseBlackListing> AllBlacklistsForCase(string caseUuid)
        {
            return Qex.ReturnsCollection(ParseEdaCaseBlackListing)
                .WithText(@"
SELECT [ServiceUid], [CaseUuid], [Active], [Attempts], [Reason], [Created], [Detail] 
FROM [dbo].[EdaCaseBlackListings] 
WHERE [CaseUuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        public void BlacklistCase(string caseUuid, string serviceUid, int attemptCount, string reason, string detail)
        {
            // The insert writes Active as 1 and gives no Created value. If the insert raises any
            // error, such as a duplicate row, the CATCH updates the row for this service and case
            // instead. That update re-activates the row and overwrites Attempts, Reason and
            // Detail.
            Qex.ReturnsNothing()
                .WithText(@"
BEGIN TRY
    INSERT INTO [dbo].[EdaCaseBlackListings]
             ([ServiceUid], [CaseUuid], [Active], [Attempts], [Reason], [Detail])
      VALUES (@serviceUid,  @caseUuid,   1,       @attempts,  @reason,  @detail)
END TRY
BEGIN CATCH
    UPDATE [dbo].[EdaCaseBlackListings]
    SET [Active] = 1, [Attempts] = @attempts, [Reason] = @reason, [Detail] = @detail
    WHERE [ServiceUid] = @serviceUid AND [CaseUuid] = @caseUuid
END CATCH;
")
                .AddStringParameter("@serviceUid", serviceUid)
                .AddStringParameter("@caseUuid", caseUuid)
                .AddIntParameter("@attempts", attemptCount)
                .AddStringParameter("@reason", reason)
                .AddStringParameter("@detail", detail)
                .Execute();
        }

        /// <summary>
        /// The EXISTS query yields 1 or 0. It is true when any service has an active row for the
        /// case. For example, one row with Active 0 and another with Active 1 gives 1, so the
        /// result is true.
        /// </summary>
        public bool BlackListed(string caseUuid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaCaseBlackListings]
    WHERE [CaseUuid] = @caseUuid AND [Active] = 1
) THEN 1 ELSE 0 END AS [IsBlacklisted];
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute() > 0;
        }

        /// <summary>
        /// Deactivates the case's rows for every service at once.
        /// </summary>
        public void UnBlacklistCase(string caseUuid)
        {
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[EdaCaseBlackListings]
SET [Active] = 0
WHERE [CaseUuid] = @caseUuid
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Deactivates only the row for this service, so other services' active rows still make
        /// BlackListed true.
        /// </summary>
        public void UnBlacklistCase(string caseUuid, string serviceUid)
        {
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[EdaCaseBlackListings]
SET [Active] = 0
WHERE [ServiceUid] = @serviceUid AND [CaseUuid] = @caseUuid
")
                .AddStringParameter("@serviceUid", serviceUid)
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Reads the columns by name, so the order of columns in the SELECT does not matter.
        /// </summary>
        private static EdaCaseBlackListing ParseEdaCaseBlackListing(DbDataReader r)
        {
            return new EdaCaseBlackListing
            {
                ServiceUid = r.GetString("ServiceUid"),
                CaseUuid   = r.GetString("CaseUuid"),
                Active     = r.GetBoolean("Active"),
                Attempts   = r.GetInt32("Attempts"),
                Reason     = r.GetString("Reason"),
                Created    = r.GetDateTime("Created"),
                Detail     = r.GetString("Detail"),
            };
        }
    }
}
