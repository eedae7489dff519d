/*
 * Appends one row to the GlobalAudits table per call, recording who did what to which item.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using System;
using System.Threading;

namespace IXVARO.EdaRepository.Management
{
  internal sealed class GlobalAuditRepository : IGlobalAuditRepository
  {
    private readonly QueryExecutor Qex;

    internal GlobalAuditRepository(QueryExecutor qex)
    {
      Qex = qex;
    }

    public void AddAuditRecord(GlobalAuditActions action, string type, int affectedId, string affectedDescription, string additionalData = null)
    {
      // Takes the name from the thread's current principal and falls back to the operating-system
      // user name when that name is null or empty.
      string username = Thread.CurrentPrincipal.Identity.Name;
      if (string.IsNullOrEmpty(username))
      {
        username = Environment.UserName;
      }

      // The timestamp comes from getutcdate() on the server, so it is the database's UTC time.
      // Action is stored as the enum member's name rather than its number.
      NonQueryExecutor q
        = Qex.ReturnsNothing()
            .WithText(@"
INSERT INTO [dbo].[GlobalAudits]
( [Timestamp], [UserName], [Action], [Type], [AffectedId], [AffectedDescription], [AdditionalData] )
VALUES(getutcdate(), @UserName, @Action, @Type, @AffectedId, @AffectedDescription, @AdditionalData)")
            .AddStringParameter("@UserName", username)
            .AddStringParameter("@Action", action.ToString())
            .AddStringParameter("@Type", type)
            .AddIntParameter("@AffectedId", affectedId)
            .AddStringParameter("@AffectedDescription", affectedDescription)
            .AddStringNullableParameter("@AdditionalData", additionalData);

      q.Execute();
    }
  }
}
