/*
 * Stores broker instances in the BrokerInstanceInfo table and keeps their Priority values in order
 * when instances are added, removed or re-ranked. Each synchronous method starts its async
 * counterpart with Task.Run and blocks on it through RunSync. Writes that move a priority call the
 * two shift helpers around the main statement, so the other rows make room or close a gap. Adding,
 * removing, updating and promoting to primary then write an audit entry after the database change.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
namespace VELMELIA.WorkflowEngine.DatabaseRepository;

/// <summary>
/// All SQL goes through the injected QueryExecutor, and audit entries go to the injected
/// repository; both are held for the instance's lifetime.
/// </summary>
internal sealed class BrokerInstanceDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository) : IBrokerInstanceRepository
{
    private const string AuditLogPrefix = "[BrokerInstance] ";
    /// <summary>
    /// Column list shared by both SELECT statements, so ParseBrokerInstanceInfo reads the same four
    /// columns from either result.
    /// </summary>
    private const string BrokerInstanceColumns = "[ServerName], [IsPrimaryBroker], [ConnectionInfo], [Priority]";
    private readonly IAuditLogRepository AuditLog = auditLogRepository;
    private readonly QueryExecutor Qex = qex;

    public void AddBrokerInstance(BrokerInstanceInfo brokerInstanceInfo) => Task.Run(() => AddBrokerInstanceAsync(brokerInstanceInfo)).RunSync();
    public async Task AddBrokerInstanceAsync(BrokerInstanceInfo brokerInstanceInfo)
    {
        // Rows at or above the new priority go up by one before the insert, so the new instance
        // takes that slot; adding at 2 moves existing 2 and 3 to 3 and 4.
        await ShiftLowerPriorityInstancesDownAsync(brokerInstanceInfo.Priority, brokerInstanceInfo.ServerName).ConfigureAwait(false);
        _ = await Qex.ReturnsNothing().WithText(@"
INSERT INTO [dbo].[BrokerInstanceInfo] ([ServerName], [IsPrimaryBroker], [ConnectionInfo], [Priority]
) VALUES (@serverName, @isPrimaryBroker, @connectionInfo, @priority)
")
       .AddStringParameter("@serverName", brokerInstanceInfo.ServerName)
       .AddBoolParameter("@isPrimaryBroker", brokerInstanceInfo.IsPrimaryBroker)
       .AddStringParameter("@connectionInfo", brokerInstanceInfo.ConnectionInfo)
       .AddIntParameter("@priority", brokerInstanceInfo.Priority)
       .ExecuteAsync().ConfigureAwait(false);

        await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Added new Broker Instance: {brokerInstanceInfo}");
    }


    public ICollection<BrokerInstanceInfo> GetBrokerInstances() => Task.Run(() => GetBrokerInstancesAsync()).RunSync();

    public async Task<ICollection<BrokerInstanceInfo>> GetBrokerInstancesAsync() => await Qex.ReturnsCollection(ParseBrokerInstanceInfo).WithText($"SELECT {BrokerInstanceColumns} FROM [dbo].[BrokerInstanceInfo]").ExecuteAsync().ConfigureAwait(false);

    public void RemoveBrokerInstance(BrokerInstanceInfo brokerInstance) => Task.Run(() => RemoveBrokerInstanceAsync(brokerInstance)).RunSync();
    public async Task RemoveBrokerInstanceAsync(BrokerInstanceInfo brokerInstance)
    {
        _ = await Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[BrokerInstanceInfo] WHERE [ServerName] = @serverName")
       .AddStringParameter("@serverName", brokerInstance.ServerName)
       .ExecuteAsync().ConfigureAwait(false);

        // After the delete, rows at or above the removed priority drop by one to close the gap;
        // removing 2 turns 3 and 4 into 2 and 3.
        await ShiftLowerPriorityInstancesUpAsync(brokerInstance.Priority, brokerInstance.ServerName).ConfigureAwait(false);
        await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed Broker Instance: {brokerInstance}");
    }
    public void SetCurrentPrimaryBrokerInstance(string serverName, bool isPrimaryBroker) => Task.Run(() => SetCurrentPrimaryBrokerInstanceAsync(serverName, isPrimaryBroker)).RunSync();
    public async Task SetCurrentPrimaryBrokerInstanceAsync(string serverName, bool isPrimaryBroker)
    {
        _ = await Qex.ReturnsNothing().WithText(@"
UPDATE [dbo].[BrokerInstanceInfo] 
SET [IsPrimaryBroker] = @isPrimaryBroker 
WHERE [ServerName] = @serverName
")
       .AddBoolParameter("@isPrimaryBroker", isPrimaryBroker)
       .AddStringParameter("@serverName", serverName)
       .ExecuteAsync().ConfigureAwait(false);

        // Only a promotion is audited; setting the flag to false logs nothing, and other rows'
        // IsPrimaryBroker values are left unchanged.
        if (isPrimaryBroker)
        {
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Set primary Broker Instance to servername: {serverName}");
        }
    }

    public void UpdateBrokerInstance(BrokerInstanceInfo brokerInstanceInfo) => Task.Run(() => UpdateBrokerInstanceAsync(brokerInstanceInfo)).RunSync();
    public async Task UpdateBrokerInstanceAsync(BrokerInstanceInfo brokerInstanceInfo)
    {
        // Finds the stored row by server name; if there is none the method does nothing, with no
        // insert and no audit entry.
        var existingInstance = await GetBrokerInstanceInfoAsync(brokerInstanceInfo).ConfigureAwait(false);
        if (existingInstance is not null)
        {
            var existingPriority = existingInstance.Priority;
            var newPriority = brokerInstanceInfo.Priority;
            var isPriorityChanged = newPriority != existingPriority;
            var shiftDownNewPriority = newPriority;
            // The closing shift starts at existing+1 in both directions: moving up leaves the gap
            // at the old slot, while moving down first pushes the row from its old slot to
            // existing+1, which becomes the vacated slot once the row is rewritten.
            var shiftUpNewPriority = existingPriority + 1;
            // Moving to a larger number writes the row one slot higher, because it still holds its
            // old slot during the shifts. Trace 2 to 5: rows at 6 and above rise, the row is
            // written at 6, then rows from 3 upward fall, leaving it at 5 and the former 3 to 5 at
            // 2 to 4.
            if (existingPriority < newPriority)
            {
                shiftDownNewPriority++;
                newPriority++;
            }
            if (isPriorityChanged)
            {
                await ShiftLowerPriorityInstancesDownAsync(shiftDownNewPriority, brokerInstanceInfo.ServerName).ConfigureAwait(false);
            }

            _ = await Qex.ReturnsNothing().WithText(@"
UPDATE [dbo].[BrokerInstanceInfo] 
SET [IsPrimaryBroker] = @isPrimaryBroker, [ConnectionInfo] = @connectionInfo, [Priority] = @priority 
WHERE [ServerName] = @serverName
")
           .AddStringParameter("@serverName", brokerInstanceInfo.ServerName)
           .AddBoolParameter("@isPrimaryBroker", brokerInstanceInfo.IsPrimaryBroker)
           .AddStringParameter("@connectionInfo", brokerInstanceInfo.ConnectionInfo)
           .AddIntParameter("@priority", isPriorityChanged ? newPriority : brokerInstanceInfo.Priority)
           .ExecuteAsync().ConfigureAwait(false);
            if (isPriorityChanged)
            {
                await ShiftLowerPriorityInstancesUpAsync(shiftUpNewPriority, brokerInstanceInfo.ServerName).ConfigureAwait(false);
            }
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Updated Broker Instance values to: {brokerInstanceInfo}");
        }
    }

    /// <summary>
    /// Maps the current reader row, passing string.Empty as the fallback for ConnectionInfo; the
    /// constructor takes connection info before priority and the primary flag last.
    /// </summary>
    private static BrokerInstanceInfo ParseBrokerInstanceInfo(DbDataReader reader)
    {
        var serverName = reader.GetString("ServerName");
        var isPrimaryBroker = reader.GetBoolean("IsPrimaryBroker");
        var connectionInfo = reader.GetString("ConnectionInfo", string.Empty);
        var priority = reader.GetInt32("Priority");
        return new BrokerInstanceInfo(serverName, connectionInfo, priority, isPrimaryBroker);
    }

    /// <summary>
    /// The nullable result is what UpdateBrokerInstanceAsync checks to skip servers with no stored
    /// row.
    /// </summary>
    private async Task<BrokerInstanceInfo?> GetBrokerInstanceInfoAsync(BrokerInstanceInfo brokerInstanceInfo) => await Qex.ReturnsScalar(ParseBrokerInstanceInfo).WithText($"SELECT {BrokerInstanceColumns} FROM [dbo].[BrokerInstanceInfo] WHERE [ServerName] = @serverName")
               .AddStringParameter("@serverName", brokerInstanceInfo.ServerName)
               .ExecuteAsync().ConfigureAwait(false);


    /// <summary>
    /// Adds one to the Priority of at most 1000 rows whose Priority is at least the given value,
    /// lowest first. The server name is bound, but the statement matches on priority alone, so the
    /// instance being moved is shifted too when its priority is in range.
    /// </summary>
    private async Task ShiftLowerPriorityInstancesDownAsync(int priority, string serverName) => await Qex.ReturnsNothing().WithText(@"
;WITH CTE ([Priority]) AS (
  SELECT TOP(1000) [Priority]
  FROM [dbo].[BrokerInstanceInfo] 
  WHERE [Priority] >= @priority 
  ORDER BY [Priority]
)
UPDATE CTE
SET [Priority] = [Priority] + 1 
")
   .AddIntParameter("@priority", priority)
   .AddStringParameter("@serverName", serverName)
   .ExecuteAsync().ConfigureAwait(false);
    /// <summary>
    /// Mirror of the downward shift: subtracts one from at most 1000 rows whose Priority is at or
    /// above the given value, closing a vacated slot.
    /// </summary>
    private async Task ShiftLowerPriorityInstancesUpAsync(int priority, string serverName) => await Qex.ReturnsNothing().WithText(@"
;WITH CTE ([Priority]) AS (
  SELECT TOP(1000) [Priority]
  FROM [dbo].[BrokerInstanceInfo] 
  WHERE [Priority] >= @priority 
  ORDER BY [Priority]
)
UPDATE CTE
SET [Priority] = [Priority] - 1 
")
   .AddIntParameter("@priority", priority)
   .AddStringParameter("@serverName", serverName)
   .ExecuteAsync().ConfigureAwait(false);


}
