/*
 * Manages email hash configurations: named, versioned lists of member values kept in order, each
 * with a stored member hash. Every write runs inside a transaction as one SQL batch built from
 * shared fragments. In that batch, the member VALUES rows and their numbered parameters are
 * generated from the caller's ID list. Deleting or modifying a configuration first copies its
 * current members into a history table, tagged with the current version number, and then removes
 * them. Reads return the member catalogue, a configuration's members in saved order, and
 * configuration rows and counts.
 */
using System.Data.Common;
using System.Text;
using IXVARO.EdaData.Emails;
using VELMELIA.GenUtils.Sql;

namespace IXVARO.EdaRepository.Management;

internal sealed class GlobalEmailHashConfigurationRepository
    (QueryExecutor qex)
    : IGlobalEmailHashConfigurationRepository
{
    public int AddNewHashConfiguration
        (string configurationName,
        string newConfigHash,
        IList<int> configurationMemberIds)
    {
        // One batch inserts the configuration at version 0 and keeps its identity in
        // @ConfigurationId via SCOPE_IDENTITY. It selects that identity as the scalar result, then
        // inserts the member rows that reference it.
        return qex.AsTransaction().Execute((tex) =>
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"
SET NOCOUNT ON
DECLARE @ConfigurationId int
INSERT INTO [dbo].[EmailHashConfigurations]
( 
    [ConfigurationName], [VersionNumber], [ConfigurationMemberHash] 
)
VALUES (@ConfigurationName, 0, @ConfigurationMemberHash)
SET @ConfigurationId = SCOPE_IDENTITY();
SELECT @ConfigurationId;
");
            sb.AppendLine(AddHashConfigurationMembersSql);
            var exec = tex.ReturnsScalar<int>()
                .AddStringParameter("@ConfigurationName", configurationName)
                .AddStringParameter("@ConfigurationMemberHash", newConfigHash);
            // Each member gets its own pair of parameters and a 1-based sort order taken from its
            // position. For IDs [7, 3] this adds @MemberId1=7, @SortOrder1=1, @MemberId2=3 and
            // @SortOrder2=2, with rows (@ConfigurationId, @MemberId1, @SortOrder1),
            // (@ConfigurationId, @MemberId2, @SortOrder2).
            int paIndex = 0;
            foreach (int memberId in configurationMemberIds)
            {
                paIndex++;
                string paMemberId = paIndex.ToString();
                string memberIdParam = $"@MemberId{paMemberId}";
                string sortOrderParam = $"@SortOrder{paMemberId}";
                exec.AddIntParameter(memberIdParam, memberId)
                    .AddIntParameter(sortOrderParam, paIndex);

                // The separator goes before every row after the first, so the row list never ends
                // in a comma.
                if (paIndex > 1)
                    sb.AppendLine(", ");
                sb.Append($@"(@ConfigurationId, {memberIdParam}, {sortOrderParam})");
            }
            
            // The text is set last, once the loop has appended every row whose parameters were
            // just added.
            return exec.WithText(sb.ToString()).Execute();

        });
    }
    

    /// <summary>
    /// Archives the members, deletes them, and then deletes the configuration row. Members are
    /// removed before the row they reference, and the transaction keeps all three steps together.
    /// </summary>
    public void DeleteHashConfiguration(int configurationId)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(AddHashConfigurationHistorySql);
        sb.AppendLine(DeleteHashConfigurationMembersSql);
        sb.AppendLine("DELETE FROM [dbo].[EmailHashConfigurations] WHERE [Id] = @ConfigurationId");

        qex.AsTransaction().Execute((tex) =>
        {
            tex.ReturnsNothing().WithText(sb.ToString())
                .AddIntParameter("@ConfigurationId", configurationId)
                .Execute();
        });
    }

    public ICollection<EmailHashMemberValue> GetAllHashMembers()
    {
        return qex.ReturnsCollection((DbDataReader r) => ParseEmailHashMemberValue(r))
            .WithText(@"SELECT [Id], [TableName], [ColumnName], [PropertyName], [DisplayName] FROM [dbo].[EmailHashMemberValues]")
            .Execute();
    }

    public ICollection<HashMemberDisplayInfo> GetAllMembersInConfiguration(int configurationId)
    {
        // SortOrder holds the 1-based position each member had in the list when it was saved, so
        // rows come back in that saved order.
        return qex.ReturnsCollection((DbDataReader r) => ParseHashMemberDisplayInfoWithSortOrder(r))
            .WithText(@"
SELECT hmv.[Id], hmv.[DisplayName], hcm.[SortOrder]
FROM [dbo].[EmailHashConfigurationMembers] hcm
JOIN [dbo].[EmailHashMemberValues] hmv
  ON hmv.[Id] = hcm.[MemberId]
JOIN [dbo].[EmailHashConfigurations] hc
  ON hc.[Id] = hcm.[ConfigurationId]
WHERE hc.[Id] = @ConfigurationId
ORDER BY hcm.[SortOrder]
")
            .AddIntParameter("@ConfigurationId", configurationId).Execute();
    }

    public int GetConfigurationCount()
    {
        return qex.ReturnsScalar<int>()
            .WithText("SELECT COUNT([Id]) FROM [dbo].[EmailHashConfigurations]")
            .Execute();
    }

    public IList<EmailHashConfiguration> GetHashConfigurationList()
    {
        return qex.ReturnsCollection(ParseEmailHashConfiguration)
            .WithText(@"SELECT [Id], [ConfigurationName], [VersionNumber], [ConfigurationMemberHash] FROM [dbo].[EmailHashConfigurations]")
            .Execute();
    }

    /// <summary>
    /// Returns only the stored member hash of the one configuration with the given Id.
    /// </summary>
    public string GetMemberHashForConfiguration(int configurationId)
    {
        return qex.ReturnsScalar<string>()
            .WithText("SELECT [ConfigurationMemberHash] FROM [dbo].[EmailHashConfigurations] WHERE [Id] = @ConfigurationId")
            .AddIntParameter("@ConfigurationId", configurationId)
            .Execute();
    }

    public EmailHashConfiguration GetSingleHashConfigurationData(int configurationId)
    {
        return qex.ReturnsScalar(r => ParseEmailHashConfiguration(r))
            .WithText(@"
SELECT [Id], [ConfigurationName], [VersionNumber], [ConfigurationMemberHash] 
FROM [dbo].[EmailHashConfigurations] 
WHERE [Id] = @ConfigurationId
")
            .AddIntParameter("@ConfigurationId", configurationId)
            .Execute();
    }

    /// <summary>
    /// Returns the new version number. The batch archives the current members under the current
    /// version, replaces them with the new list (numbered as in AddNewHashConfiguration), then
    /// raises the version and stores the new hash. For example, a configuration at version 2 has
    /// its old members archived as version 2, and 3 is returned.
    /// </summary>
    public int ModifyExistingHashConfiguration
        (int configurationId,
        string updatedConfigHash,
        IEnumerable<int> configurationMemberIds)
    {
        return qex.AsTransaction().Execute((tex) =>
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(AddHashConfigurationHistorySql);
            sb.AppendLine(DeleteHashConfigurationMembersSql);
            sb.AppendLine(AddHashConfigurationMembersSql);

            var exec = tex.ReturnsScalar<int>()
                .AddIntParameter("@ConfigurationId", configurationId)
                .AddStringParameter("@ConfigurationMemberHash", updatedConfigHash);

            int paIndex = 0;
            foreach (int memberId in configurationMemberIds)
            {
                paIndex++;
                string paMemberId = paIndex.ToString();
                string memberIdParam = $"@MemberId{paMemberId}";
                string sortOrderParam = $"@SortOrder{paMemberId}";
                exec.AddIntParameter(memberIdParam, memberId)
                    .AddIntParameter(sortOrderParam, paIndex);

                if (paIndex > 1)
                    sb.AppendLine(", ");
                sb.Append($@"(@ConfigurationId, {memberIdParam}, {sortOrderParam})");
            }

            // This text is appended after the VALUES rows, and its leading line break ends the
            // member insert. OUTPUT Inserted.[VersionNumber] supplies the batch's scalar result.
            sb.AppendLine(@"
UPDATE [dbo].[EmailHashConfigurations]
SET [VersionNumber] = [VersionNumber] + 1,
    [ConfigurationMemberHash] = @ConfigurationMemberHash
OUTPUT Inserted.[VersionNumber]
WHERE [Id] = @ConfigurationId
");
            return exec.WithText(sb.ToString()).Execute();

        });
    }

    /// <summary>
    /// Snapshots a configuration's current members with its current version. Delete and Modify both
    /// run it before removing members, so it must come first in their batches, which also puts SET
    /// NOCOUNT ON at the start.
    /// </summary>
    private const string AddHashConfigurationHistorySql = @"
SET NOCOUNT ON
INSERT INTO [dbo].[EmailHashConfigurationHistory]
(
    [ConfigurationId], [VersionNumber], [MemberId], [SortOrder]
)
SELECT hcm.[ConfigurationId], hc.[VersionNumber], hcm.[MemberId], hcm.[SortOrder]
FROM [dbo].[EmailHashConfigurationMembers] hcm
LEFT JOIN [dbo].[EmailHashConfigurations] hc
    ON hcm.[ConfigurationId] = hc.[Id]
WHERE hcm.[ConfigurationId] = @ConfigurationId
";

    /// <summary>
    /// Ends at VALUES, and callers append the row tuples directly after it.
    /// </summary>
    private const string AddHashConfigurationMembersSql = @"
INSERT INTO [dbo].[EmailHashConfigurationMembers]
(
    [ConfigurationId], [MemberId], [SortOrder]
)
VALUES
";

    private const string DeleteHashConfigurationMembersSql =
        "DELETE FROM [dbo].[EmailHashConfigurationMembers] WHERE [ConfigurationId] = @ConfigurationId";

    /// <summary>
    /// Columns are read by name, so any SELECT feeding this parser must return exactly these column
    /// names.
    /// </summary>
    private static EmailHashConfiguration ParseEmailHashConfiguration(DbDataReader r)
    {
        return new ()
        {
            Id = r.GetInt32("Id"),
            ConfigurationName = r.GetString("ConfigurationName"),
            VersionNumber = r.GetInt32("VersionNumber"),
            ConfigurationMemberHash = r.GetString("ConfigurationMemberHash")
        };
    }

    /// <summary>
    /// Reads a history row, whose VersionNumber is the version the members had when they were
    /// archived.
    /// </summary>
    private static EmailHashConfigurationHistoryMgmt ParseEmailHashConfigurationHistoryMgmt(DbDataReader r)
    {
        return new ()
        {
            Id = r.GetInt32("Id"),
            ConfigurationId = r.GetInt32("ConfigurationId"),
            MemberId = r.GetInt32("MemberId"),
            SortOrder = r.GetInt32("SortOrder"),
            VersionNumber = r.GetInt32("VersionNumber"),
        };
    }

    private static EmailHashConfigurationMemberMgmt ParseEmailHashConfigurationMemberMgmt(DbDataReader r)
    {
        return new ()
        {
            Id = r.GetInt32("Id"),
            ConfigurationId = r.GetInt32("ConfigurationId"),
            MemberId = r.GetInt32("MemberId"),
            SortOrder = r.GetInt32("SortOrder")
        };
    }

    /// <summary>
    /// TableName, ColumnName and PropertyName are read here alongside the display name, matching
    /// the GetAllHashMembers query.
    /// </summary>
    private static EmailHashMemberValue ParseEmailHashMemberValue(DbDataReader r)
    {
        return new ()
        {
            Id = r.GetInt32("Id"),
            DisplayName = r.GetString("DisplayName"),
            TableName = r.GetString("TableName"),
            ColumnName = r.GetString("ColumnName"),
            PropertyName = r.GetString("PropertyName")
        };
    }

    /// <summary>
    /// Id and DisplayName come from the member values table, and SortOrder comes from the
    /// configuration members table, matching the join in GetAllMembersInConfiguration.
    /// </summary>
    private static HashMemberDisplayInfo ParseHashMemberDisplayInfoWithSortOrder(DbDataReader r)
    {
        return new ()
        {
            Id = r.GetInt32("Id"),
            DisplayName = r.GetString("DisplayName"),
            SortOrder = r.GetInt32("SortOrder")
        };
    }
}
