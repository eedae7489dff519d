/*
 * Manages email notification rules and looks up the event types they can subscribe to, using the
 * EmailNotifications, EmailNotificationEvents and EdaCaseListings tables through one shared
 * QueryExecutor. A rule ties an event type to a stored EmailAddresses value and an optional Scope,
 * and a rule with no scope applies to every scope. Each method runs one statement, and private
 * parse methods map the rows, so their column names must match the SELECT and OUTPUT lists.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace IXVARO.EdaRepository.Management
{
  internal sealed class EmailNotificationRepository : IEmailNotificationRepository
  {
    private readonly QueryExecutor Qex;

    internal EmailNotificationRepository(QueryExecutor qex)
    {
      Qex = qex;
    }

    public EmailNotification AddNotification(EmailNotification notification)
    {
      // A null notification returns null without any database call.
      if (notification == null)
      {
        return null;
      }
      else
      {
        // OUTPUT INSERTED hands back the new row, including its database-generated Id, in the same
        // shape GetNotification reads, so ParseEmailNotification serves both.
        return Qex.ReturnsScalar<EmailNotification>(ParseEmailNotification)
          .WithText(@"
INSERT INTO [dbo].[EmailNotifications]
       ([EmailAddresses], [EventType], [Scope])
OUTPUT INSERTED.[Id], INSERTED.[EmailAddresses], INSERTED.[EventType], INSERTED.[Scope]
VALUES (@emailAddresses,  @eventType,  @scope)
")
          .AddStringParameter("@emailAddresses", notification.EmailAddresses)
          .AddIntParameter("@eventType", notification.EventType)
          .AddStringNullableParameter("@scope", notification.Scope)
          .Execute();
      }
    }

    public void DeleteAllNotifications()
    {
      Qex.ReturnsNothing()
        .WithText("DELETE FROM [dbo].[EmailNotifications]")
        .Execute();
    }

    public void DeleteNotification(int id)
    {
      Qex.ReturnsNothing()
        .WithText("DELETE FROM [dbo].[EmailNotifications] WHERE [Id] = @id")
        .AddIntParameter("@id", id)
        .Execute();
    }

    public ICollection<EmailNotificationEvent> GetAllEvents()
    {
      return Qex.ReturnsCollection<EmailNotificationEvent>(ParseEmailNotificationEvent)
        .WithText(@"
SELECT [EventTypeId], [ActivityId], [Description]
FROM [dbo].[EmailNotificationEvents]
")
        .Execute();
    }

    public ICollection<EmailNotificationDisplayData> GetAllNotifications()
    {
      // The LEFT OUTER JOIN keeps rules whose Scope is null or matches no case listing, and their
      // ScopeName is then null. For those rows ParseEmailNotificationDisplayData passes "All
      // Cases" to the reader.
      return Qex.ReturnsCollection<EmailNotificationDisplayData>(ParseEmailNotificationDisplayData)
          .WithText(@"
SELECT en.[Id], en.[EmailAddresses], en.[EventType], en.[Scope], cl.[Name] AS [ScopeName]
FROM [dbo].[EmailNotifications] en
LEFT OUTER JOIN [dbo].[EdaCaseListings] cl ON cl.[Uuid] = en.[Scope]
")
          .Execute();
    }

    public ICollection<string> GetEmailAddressesByActivityAndScope(Activities activity, string scope)
    {
      // Joins rules to events to filter by activity. A rule with a null Scope matches any scope,
      // and a scoped rule matches only its own. When scope is null, r.[Scope] = @Scope is never
      // true in SQL, so only unscoped rules come back. Each element is one row's EmailAddresses
      // value as stored.
      return Qex.ReturnsCollection<string>()
        .WithText(@"
SELECT [EmailAddresses] 
FROM [dbo].[EmailNotifications] r
INNER JOIN [dbo].[EmailNotificationEvents] e ON r.[EventType] = e.[EventTypeId]
WHERE e.[ActivityId] = @ActivityId AND (r.[Scope] IS NULL OR r.[Scope] = @Scope)
")
        .AddIntParameter("@ActivityId", (int)activity)
        .AddStringNullableParameter("@Scope", scope)
        .Execute();
    }

    public string GetEventDescriptionForActivity(Activities activity)
    {
      // A null from Execute, including a null Description, becomes an empty string, so callers
      // never get null.
      return Qex.ReturnsScalar<string>(r => r.GetStringNullable("Description"))
        .WithText(@"
SELECT [Description]
FROM [dbo].[EmailNotificationEvents]
WHERE [ActivityId] = @activityId
")
        .AddIntParameter("@activityId", (int)activity)
        .Execute() ?? string.Empty;
    }

    public string GetEventDescriptionForEventType(int eventTypeId)
    {
      // Same lookup keyed by EventTypeId, and null again maps to an empty string.
      return Qex.ReturnsScalar<string>(r => r.GetStringNullable("Description"))
        .WithText(@"
SELECT [Description]
FROM [dbo].[EmailNotificationEvents]
WHERE [EventTypeId] = @eventTypeId
")
        .AddIntParameter("@eventTypeId", eventTypeId)
        .Execute() ?? string.Empty;
    }

    public EmailNotification GetNotification(int id)
    {
      return Qex.ReturnsScalar<EmailNotification>(ParseEmailNotification)
        .WithText(@"
SELECT [Id], [EmailAddresses], [EventType], [Scope]
FROM [dbo].[EmailNotifications] 
WHERE [Id] = @id
")
        .AddIntParameter("@id", id)
        .Execute();
    }

    public void UpdateNotification(EmailNotification notification)
    {
      // A null or empty Scope picks the statement that leaves [Scope] out of the SET, so the
      // stored scope stays as it was. This method cannot change a scope to null.
      bool hasNotificationScope = !string.IsNullOrEmpty(notification.Scope);

      string sql = hasNotificationScope
        ? @"
UPDATE [dbo].[EmailNotifications]
SET [EmailAddresses] = @EmailAddresses, [EventType] = @EventType, [Scope] = @Scope
WHERE [Id] = @Id
"
        : @"
UPDATE [dbo].[EmailNotifications]
SET [EmailAddresses] = @EmailAddresses, [EventType] = @EventType
WHERE [Id] = @Id
"
        ;

      NonQueryExecutor q 
        = Qex.ReturnsNothing()
            .WithText(sql)
            .AddIntParameter("@Id", notification.Id)
            .AddStringParameter("@EmailAddresses", notification.EmailAddresses)
            .AddIntParameter("@EventType", notification.EventType);

      // @Scope is bound only with the scoped statement, matching the parameter its SQL uses.
      if(hasNotificationScope)
      {
        q.If(hasNotificationScope, (cq) => cq.AddStringNullableParameter("@Scope", notification.Scope));
      }

      q.Execute();
    }

    private static EmailNotification ParseEmailNotification(DbDataReader r)
    {
      return new EmailNotification
      {
        Id = r.GetInt32("Id"),
        EmailAddresses = r.GetString("EmailAddresses"),
        EventType = r.GetInt32("EventType"),
        Scope = r.GetStringNullable("Scope")
      };
    }

    private static EmailNotificationDisplayData ParseEmailNotificationDisplayData(DbDataReader r)
    {
      return new EmailNotificationDisplayData
      {
        Id = r.GetInt32("Id"),
        EmailAddresses = r.GetString("EmailAddresses"),
        EventType = r.GetInt32("EventType"),
        Scope = r.GetStringNullable("Scope"),
        ScopeName = r.GetString("ScopeName", "All Cases")
      };
    }

    private static EmailNotificationEvent ParseEmailNotificationEvent(DbDataReader r)
    {
      return new EmailNotificationEvent
      {
        EventTypeId = r.GetInt32("EventTypeId"),
        ActivityId = r.GetInt32("ActivityId"),
        Description = r.GetString("Description")
      };
    }
  }
}
