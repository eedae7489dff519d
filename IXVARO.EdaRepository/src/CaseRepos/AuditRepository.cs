/*
 * Writes audit records to the Audits table and reads them back. Each AddAudit call is its own
 * insert, while QueueAudit only collects entries in memory. Nothing queued reaches the database
 * until SaveAll, which streams the whole queue as one bulk copy through a nested reader that maps
 * entry properties to column positions. The acting user name is resolved once, at construction,
 * and stamped on every entry whichever path it takes. Actions are stored as enum names and parsed
 * back into AuditAction on read.
 */
using System.Data.Common;
using System.Text;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Audit;

namespace IXVARO.EdaRepository.CaseRepos;

using VELMELIA.GenUtils.Sql.SqlServer;

internal sealed class AuditRepository : IAuditRepository
{
    public AuditRepository(QueryExecutor qex)
    {
        Qex = qex;
        // The name is resolved only here, so a principal that changes later in this object's life
        // does not change the name on later audits.
        UserName = GetUsername();
    }

    // IAuditRepository implementation

    public void AddAudit(AuditAction action, string type, int affectedId, string affectedDescription,
        string value = "", string valueData = "")
    {
        // Timestamps are UTC. The action is stored as its enum name, and ParseAuditEntry parses it
        // back, so the stored text must match an AuditAction member name.
        Qex.ReturnsNothing()
            .WithText(@"
INSERT INTO [dbo].[Audits] 
(TimeStamp, UserName, Action, Type, AffectedID, AffectedDescription, Value, ValueData) 
VALUES (@timeStamp, @userName, @action, @type, @affectedID, @affectedDescription, @value, @valueData)")
            .AddDateTimeParameter("@timeStamp", DateTime.UtcNow)
            .AddStringParameter("@userName", UserName)
            .AddStringParameter("@action", action.ToString())
            .AddStringParameter("@type", type)
            .AddIntParameter("@affectedID", affectedId)
            .AddStringParameter("@affectedDescription", affectedDescription)
            .AddStringParameter("@value", value)
            .AddStringParameter("@valueData", valueData)
            .Execute();
    }

    public ICollection<AuditEntry> GetAllAuditEntries()
    {
        return Qex.ReturnsCollection(r => ParseAuditEntry(r))
            .WithText(@"
SELECT [ID], [TimeStamp], [UserName], [Action], [Type], [AffectedID], [AffectedDescription], [Value], [ValueData]
FROM [dbo].[Audits] 
")
            .Execute();
    }

    /// <summary>
    /// Columns are read by name, and the table's Type column fills ReportingType.
    /// </summary>
    private static AuditEntry ParseAuditEntry(DbDataReader r)
    {
        AuditEntry result = new AuditEntry()
        {
            Id = r.GetInt32("ID"),
            Timestamp = r.GetDateTime("TimeStamp"),
            UserName = r.GetString("UserName"),
            Action = r.GetEnumFromString<AuditAction>("Action"),
            ReportingType = r.GetString("Type"),
            AffectedId = r.GetInt32("AffectedID"),
            AffectedDescription = r.GetString("AffectedDescription"),
            Value = r.GetString("Value"),
            ValueData = r.GetString("ValueData")
        };
        
        return result;
    }

    public void QueueAudit(AuditAction action, string type, int affectedId, string affectedDescription,
        string value = "", string valueData = "")
    {
        // Takes the same values AddAudit writes, but Id is left unset because the bulk copy reader
        // has no column mapping for it.
        AuditEntry entry = new AuditEntry
        {
            Timestamp = DateTime.UtcNow,
            Action = action,
            ReportingType = type,
            AffectedId = affectedId,
            AffectedDescription = affectedDescription,
            UserName = UserName,
            Value = value,
            ValueData = valueData
        };
        queuedAuditItems.Add(entry);
    }

    public void SaveAll()
    {
        // Sends every queued entry to the Audits table in one bulk copy.
        Qex.AsBulkCopy()
            .WithDestinationTableName("Audits")
            .Execute(new AuditCustomDataReader(queuedAuditItems));
        // The queue is replaced only after Execute returns. If the copy throws, the entries stay
        // queued and a later SaveAll sends them again.
        queuedAuditItems = new List<AuditEntry>();
    }

    private IList<AuditEntry> queuedAuditItems = new List<AuditEntry>();

    /// <summary>
    /// Presents a list of entries as rows for the bulk copy. The base class asks for a column's
    /// index by name, then asks for each entry's value at that index.
    /// </summary>
    private sealed class AuditCustomDataReader : CustomDataReader<AuditEntry>
    {
        public AuditCustomDataReader(IList<AuditEntry> auditEntries)
            : base(auditEntries)
        {
        }

        /// <summary>
        /// Positions follow the Audits column order, with Id at position 0.
        /// </summary>
        private enum PropertyIndexEnum
        {
            Id = 0,
            Timestamp = 1,
            UserName = 2,
            Action = 3,
            Type = 4,
            AffectedID = 5,
            AffectedDescription = 6,
            Value = 7,
            ValueData = 8
        }

        protected override int PropertyCount => 9;

        /// <summary>
        /// Maps each of the eight written properties to its position, with ReportingType going to
        /// the Type column. Any other name, including Id, throws.
        /// </summary>
        protected override int GetPropertyIndex(string name)
        {
            switch (name)
            {
                case nameof(AuditEntry.Timestamp):
                    return (int)PropertyIndexEnum.Timestamp;
                case nameof(AuditEntry.UserName):
                    return (int)PropertyIndexEnum.UserName;
                case nameof(AuditEntry.Action):
                    return (int)PropertyIndexEnum.Action;
                case nameof(AuditEntry.ReportingType):
                    return (int)PropertyIndexEnum.Type;
                case nameof(AuditEntry.AffectedId):
                    return (int)PropertyIndexEnum.AffectedID;
                case nameof(AuditEntry.AffectedDescription):
                    return (int)PropertyIndexEnum.AffectedDescription;
                case nameof(AuditEntry.Value):
                    return (int)PropertyIndexEnum.Value;
                case nameof(AuditEntry.ValueData):
                    return (int)PropertyIndexEnum.ValueData;
            }

            throw new Exception("Property name for Audit bulk copy is not known: " + name);
        }

        /// <summary>
        /// Takes an index returned by GetPropertyIndex. Action is sent as its enum name to match
        /// AddAudit, and an index with no case, such as Id's 0, throws.
        /// </summary>
        protected override object? GetPropertyValue(AuditEntry sourceObject, int propertyIndex)
        {
            switch ((PropertyIndexEnum)propertyIndex)
            {
                case PropertyIndexEnum.Timestamp:
                    return sourceObject.Timestamp;
                case PropertyIndexEnum.UserName:
                    return sourceObject.UserName;
                case PropertyIndexEnum.Action:
                    return sourceObject.Action.ToString();
                case PropertyIndexEnum.Type:
                    return sourceObject.ReportingType;
                case PropertyIndexEnum.AffectedID:
                    return sourceObject.AffectedId;
                case PropertyIndexEnum.AffectedDescription:
                    return sourceObject.AffectedDescription;
                case PropertyIndexEnum.Value:
                    return sourceObject.Value;
                case PropertyIndexEnum.ValueData:
                    return sourceObject.ValueData;
            }

            throw new Exception("PropertyIndex for Audit bulk copy is not known: " + propertyIndex);
        }
    }

    /// <summary>
    /// Prefers the identity name of the current thread principal. When that is null or empty, it
    /// falls back to the process's operating-system user name; for example, with no principal set,
    /// the account running the process is recorded.
    /// </summary>
    private string GetUsername()
    {
        string userName = Thread.CurrentPrincipal?.Identity?.Name;
        if (string.IsNullOrEmpty(userName))
            return Environment.UserName;
        return userName;
    }

    private readonly string UserName;

    private readonly QueryExecutor Qex;
}
