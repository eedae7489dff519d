/*
 * Stores and reads the email hash configuration: a catalogue of candidate members in
 * EmailHashMemberValues, each naming a table, column and property, and the chosen members with
 * their sort order in EmailHashConfigurationMembers. Each write method builds one parameterised
 * batch in a StringBuilder, numbering each row's parameters, and runs it as a transaction on the
 * shared QueryExecutor. Both write methods replace the chosen set wholesale with the
 * truncate-and-insert text in UpdateHashConfigurationSql. SaveHashConfiguration first copies the
 * outgoing set into EmailHashConfigurationHistory under a version number. The read methods map
 * rows through the static row processors at the end of the class.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Emails;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class CaseEmailHashConfigurationRepository : ICaseEmailHashConfigurationRepository
    {
        private readonly QueryExecutor Qex;

        internal CaseEmailHashConfigurationRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        private const string UpdateHashConfigurationSql = @"
TRUNCATE TABLE [dbo].[EmailHashConfigurationMembers]
SET NOCOUNT ON
INSERT INTO [dbo].[EmailHashConfigurationMembers]
(
    [MemberId], [SortOrder]
)
VALUES
";

        public void CreateHashConfiguration(IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers, ICollection<EmailHashMemberValue> hashMemberValues)
        {
            HashMemberValuesExist();

            // The catalogue insert and the member replacement go into one batch run inside this
            // transaction, so they execute together.
            Qex.AsTransaction().Execute(tex =>
            {
                // One executor collects the parameters for both inserts, which is why the two
                // loops use distinct parameter prefixes.
                NonQueryExecutor queryExecutor = tex.ReturnsNothing();
                StringBuilder queryText = new StringBuilder();

                // The catalogue insert is emitted only when values are supplied; with none, the
                // batch starts directly with the member replacement.
                if (!hashMemberValues.IsNullOrEmpty())
                {
                    queryText.Append(@"
SET NOCOUNT ON
INSERT INTO [dbo].[EmailHashMemberValues]
(
    [TableName], [ColumnName], [PropertyName], [DisplayName]
)
VALUES
");
                    int counter = 0;
                    foreach (EmailHashMemberValue value in hashMemberValues)
                    {
                        // The counter is bumped before use, so numbering starts at 1: two values
                        // give (@TableName1, ...) followed by , (@TableName2, ...).
                        counter++;
                        string tableParameterName = "@TableName" + counter;
                        queryExecutor.AddStringParameter(tableParameterName, value.TableName);

                        string columnParameterName = "@ColumnName" + counter;
                        queryExecutor.AddStringParameter(columnParameterName, value.ColumnName);

                        string propertyParameterName = "@PropertyName" + counter;
                        queryExecutor.AddStringParameter(propertyParameterName, value.PropertyName);

                        string displayParameterName = "@DisplayName" + counter;
                        queryExecutor.AddStringParameter(displayParameterName, value.DisplayName);

                        // A comma precedes every tuple after the first, which keeps the VALUES
                        // list valid SQL.
                        if(counter > 1) { queryText.Append(", "); }
                        queryText.AppendLine($"({tableParameterName}, {columnParameterName}, {propertyParameterName}, {displayParameterName})");
                    }
                }

                // Members are appended after the truncate. For members Id 7 sort 1 and Id 3 sort
                // 2, the text ends VALUES (@MemberId1, @SortOrder1), (@MemberId2, @SortOrder2),
                // with those four ints bound.
                queryText.AppendLine(UpdateHashConfigurationSql);
                int count = 0;
                foreach(HashMemberDisplayInfo member in hashConfigurationMembers)
                {
                    count++;
                    string memberIdParameterName = $"@MemberId{count}";
                    queryExecutor.AddIntParameter(memberIdParameterName, member.Id);

                    string sortOrderParameterName = $"@SortOrder{count}";
                    queryExecutor.AddIntParameter(sortOrderParameterName, member.SortOrder);

                    if(count > 1) { queryText.Append(", "); }
                    queryText.Append($"({memberIdParameterName}, {sortOrderParameterName})");
                }

                string queryString = queryText.ToString();
                queryExecutor.WithText(queryString).Execute();
            }, false);
        }

        /// <summary>
        /// The TOP 1 probe returns 1 when any row exists, and only a returned 1 counts as true.
        /// </summary>
        public bool EmailHashMembersExist()
        {
            int count = Qex.ReturnsScalar<int>()
             .WithText(@"SELECT TOP 1 1 FROM [dbo].[EmailHashConfigurationMembers]")
             .Execute();

            return count == 1;
        }

        /// <summary>
        /// Lists the whole catalogue without sort order, since these rows carry no SortOrder column
        /// and use the parser that leaves it unset.
        /// </summary>
        public ICollection<HashMemberDisplayInfo> GetAllAvailableMembers()
        {
            return Qex.ReturnsCollection<HashMemberDisplayInfo>(r => ParseHashMemberDisplayInfoObject(r))
                .WithText(@"
SELECT [Id], [DisplayName]
FROM [dbo].[EmailHashMemberValues]
")
                .Execute();
        }

        /// <summary>
        /// Joins the chosen members to their catalogue rows to attach DisplayName. There is no
        /// ORDER BY, so callers that need order must sort on SortOrder themselves.
        /// </summary>
        public ICollection<HashMemberDisplayInfo> GetAllMembersInConfiguration()
        {
            return Qex.ReturnsCollection<HashMemberDisplayInfo>(r => ParseHashMemberDisplayInfoObjectWithSortOrder(r))
                .WithText(@"
SELECT hmv.[Id], hmv.[DisplayName], hcm.[SortOrder]
FROM [dbo].[EmailHashConfigurationMembers] hcm
JOIN [dbo].[EmailHashMemberValues] hmv
  ON hmv.[Id] = hcm.[MemberId]
")
                .Execute();
        }

        /// <summary>
        /// Returns full catalogue details of only the chosen members, ordered by SortOrder; the
        /// inner join drops catalogue entries that are not chosen.
        /// </summary>
        public IList<EmailHashMemberValue> GetEmailHashMemberValuesInSortOrder()
        {
            return Qex.ReturnsCollection<EmailHashMemberValue>(r => ParseEmailHashMemberValue(r))
                .WithText(@"
SELECT hmv.[Id], hmv.[TableName], hmv.[ColumnName], hmv.[DisplayName], hmv.[PropertyName] 
FROM [dbo].[EmailHashConfigurationMembers] hcm
  JOIN [dbo].[EmailHashMemberValues] hmv ON hmv.[Id] = hcm.[MemberId]
ORDER BY hcm.[SortOrder]
")
                .Execute();
        }

        public bool HashMemberValuesExist()
        {
            int count = Qex.ReturnsScalar<int>()
                .WithText(@"SELECT TOP 1 1 FROM [dbo].[EmailHashMemberValues]")
                .Execute();

            return count == 1;
        }

        public void SaveHashConfiguration(IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers, int currentVersion)
        {
            Qex.AsTransaction().Execute(tex =>
            {
                // @VersionNumber is bound once and reused for every copied history row.
                NonQueryExecutor queryExecutor = tex.ReturnsNothing()
                    .AddIntParameter("@VersionNumber", currentVersion);
                StringBuilder queryText = new StringBuilder();

                // The history copy must precede the truncate in the shared tail; in the reverse
                // order the snapshot would find the member table already empty.
                queryText.AppendLine(@"
INSERT INTO [dbo].[EmailHashConfigurationHistory]
(
    [VersionNumber], [MemberId], [SortOrder]
)
SELECT @VersionNumber, [MemberId], [SortOrder]
FROM [dbo].[EmailHashConfigurationMembers]
");
                queryText.Append(UpdateHashConfigurationSql);
                int count = 0;
                foreach (HashMemberDisplayInfo member in hashConfigurationMembers)
                {
                    count++;
                    string memberIdParameterName = $"@MemberId{count}";
                    queryExecutor.AddIntParameter(memberIdParameterName, member.Id);

                    string sortOrderParameterName = $"@SortOrder{count}";
                    queryExecutor.AddIntParameter(sortOrderParameterName, member.SortOrder);

                    if (count > 1) { queryText.Append(", "); }
                    queryText.AppendLine($"({memberIdParameterName}, {sortOrderParameterName})");
                }

                string queryString = queryText.ToString();
                queryExecutor.WithText(queryString).Execute();
            }, false);
        }

        #region Row Processors

        /// <summary>
        /// Maps a history row and needs the Id, MemberId, SortOrder and VersionNumber columns in
        /// the result set.
        /// </summary>
        private static EmailHashConfigurationHistoryMgmt ParseEmailHashConfigurationHistory(DbDataReader r) => new EmailHashConfigurationHistoryMgmt
        {
            Id = r.GetInt32("Id"),
            MemberId = r.GetInt32("MemberId"),
            SortOrder = r.GetInt32("SortOrder"),
            VersionNumber = r.GetInt32("VersionNumber"),
        };

        private static EmailHashConfigurationMemberMgmt ParseEmailHashConfigurationMember(DbDataReader r) => new EmailHashConfigurationMemberMgmt
        {
            MemberId = r.GetInt32("MemberId"),
            SortOrder = r.GetInt32("SortOrder"),
        };

        /// <summary>
        /// Used by GetEmailHashMemberValuesInSortOrder; it reads the five catalogue columns by
        /// name, so that SELECT must keep those column names.
        /// </summary>
        private static EmailHashMemberValue ParseEmailHashMemberValue(DbDataReader r) => new EmailHashMemberValue
        {
            Id = r.GetInt32("Id"),
            DisplayName = r.GetString("DisplayName"),
            TableName = r.GetString("TableName"),
            ColumnName = r.GetString("ColumnName"),
            PropertyName = r.GetString("PropertyName")
        };

        private static HashMemberDisplayInfo ParseHashMemberDisplayInfoObject(DbDataReader r) => new HashMemberDisplayInfo
        {
            Id = r.GetInt32("Id"),
            DisplayName = r.GetString("DisplayName")
        };

        /// <summary>
        /// Used by GetAllMembersInConfiguration, whose query adds SortOrder from the member table.
        /// </summary>
        private static HashMemberDisplayInfo ParseHashMemberDisplayInfoObjectWithSortOrder(DbDataReader r) => new HashMemberDisplayInfo
        {
            Id = r.GetInt32("Id"),
            DisplayName = r.GetString("DisplayName"),
            SortOrder = r.GetInt32("SortOrder")
        };

        #endregion
    }
}
