/*
 * Reads and writes rows of the EdaUserAudits table through a shared QueryExecutor, with one SQL
 * statement per method. Reads map each row through ParseEdaUserAudit, so the SELECT column lists
 * and that parser must stay in step. The Action enum is stored as its integer value and cast back
 * on read.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;



namespace IXVARO.EdaRepository.Management
{
  internal sealed class EdaUserAuditRepository : IEdaUserAuditRepository
  {
    private readonly QueryExecutor Qex;

    internal EdaUserAuditRepository(QueryExecutor qex)
    {
      Qex = qex;
    }

    public void DeleteAllUserAudits()
    {
      Qex.ReturnsNothing()
        .WithText("DELETE FROM [dbo].[EdaUserAudits]")
        .Execute();
    }

    public int GetCountOfAuditEntries()
    {
      return Qex.ReturnsScalar<int>()
        .WithText("SELECT COUNT(*) FROM [dbo].[EdaUserAudits]")
        .Execute();
    }

    public ICollection<EdaUserAudit> GetPagedUserAudits(int pageNumber, int numberOfItemsPerPage)
    {
      // Converts the 1-based page number to a 0-based row offset: page 3 with 20 per page gives (3
      // - 1) * 20 = 40, so rows 41 to 60 come back. pageNumber must be at least 1, since OFFSET
      // takes no negative count.
      int startingIndex = (pageNumber - 1) * numberOfItemsPerPage; // 1 based index from user

      // OFFSET/FETCH needs the ORDER BY, and ordering by PerformedOn makes pages run from the
      // oldest entry to the newest.
      return Qex.ReturnsCollection<EdaUserAudit>(ParseEdaUserAudit)
        .WithText(@"
SELECT [Id], [PerformedBy], [PerformedOn], [UserId], [Username], [Action], [Changes]
FROM [dbo].[EdaUserAudits]
ORDER BY [PerformedOn]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")    
        .AddIntParameter("@startingIndex", startingIndex)
        .AddIntParameter("@countOfRows", numberOfItemsPerPage)
        .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
        .Execute();
    }

    public ICollection<EdaUserAudit> GetUserAuditEntriesForUser(System.Guid userId, UserAuditAction auditAction)
    {
      return Qex.ReturnsCollection<EdaUserAudit>(ParseEdaUserAudit)
        .WithText(@"
SELECT [Id], [PerformedBy], [PerformedOn], [UserId], [Username], [Action], [Changes]
FROM [dbo].[EdaUserAudits]
WHERE [UserId] = @userId AND [Action] = @action
")
        .AddGuidParameter("@userId", userId)
        .AddIntParameter("@action", (int)auditAction)
        .Execute();
    }

    public void LogUserEntry(EdaUserAudit userAudit)
    {
      // Id is left out of the insert, so the database supplies it, and ParseEdaUserAudit later
      // reads it back.
      Qex.ReturnsNothing()
        .WithText(@"
INSERT INTO [dbo].[EdaUserAudits]
       ([PerformedBy], [PerformedOn], [UserId], [Username], [Action], [Changes])
VALUES (@performedBy,  @performedOn,  @userId,  @username,  @action,  @changes)
")
        .AddStringParameter("@performedBy", userAudit.PerformedBy)
        .AddDateTimeParameter("@performedOn", userAudit.PerformedOn)
        .AddGuidParameter("@userId", userAudit.UserId)
        .AddStringParameter("@username", userAudit.Username)
        .AddIntParameter("@action", (int)userAudit.Action)
        .AddStringParameter("@changes", userAudit.Changes)
        .Execute();
    }

    /// <summary>
    /// Casts the stored integer straight back to UserAuditAction, so the enum's numeric values must
    /// not change once rows exist.
    /// </summary>
    private static EdaUserAudit ParseEdaUserAudit(DbDataReader r)
    {
      return new EdaUserAudit
      {
        Id = r.GetInt32("Id"),
        PerformedBy = r.GetString("PerformedBy"),
        PerformedOn = r.GetDateTime("PerformedOn"),
        UserId = r.GetGuid("UserId"),
        Username = r.GetString("Username"),
        Action = (UserAuditAction)r.GetInt32("Action"),
        Changes = r.GetString("Changes")
      };
    }
  }
}
