/*
 * Reads and writes email-related case metadata in a SQL database through one shared QueryExecutor,
 * and keeps no other state. Hash writes build a single SQL batch from escaped literal rows.
 * AddEmailHashes stages a batch in a temp table, copies it into InventoryItems, then claims
 * unassigned DedupeSession rows. The read methods pass ids as an int-list parameter or a single
 * int parameter, and static Parse* methods map reader rows by column name. GetDataForHashing
 * relies on GenerateDataHashBaseSql to build a column list in the caller's order, then turns every
 * returned field into a string through the caller's modifier.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Emails;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Holds no state of its own beyond the executor, so each method is a self-contained query or
    /// batch.
    /// </summary>
    internal sealed class EmailRepository : IEmailRepository
    {
        /// <summary>
        /// Every method sends its SQL through this executor; write methods wrap it with
        /// AsTransaction, reads call it directly.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal EmailRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Writes one batch of item hashes in a single SQL command and stamps every row with the
        /// same configuration version. The temp table's primary key on InventoryId means a batch
        /// that repeats an item id fails on insert. Hash must fit nvarchar(50), Md5Hash 32 chars
        /// and Sha1Hash 40. SQL Server caps a single INSERT ... VALUES list at 1000 rows.
        /// </summary>
        public void AddEmailHashes(IList<HashToAdd> valuesToAdd, int processingSessionId, int emailHashConfigurationVersion)
        {
            // Each item becomes one row tuple, e.g. id 42 with hash O'x gives ( 42, 'O''x', ...,
            // @configurationVersion ). The version is a parameter named in every tuple rather than
            // repeated as a literal.
            var valueStrings = valuesToAdd.Select(x => $"( {x.Item.Id.ToString()}, '{EscapeLiteral(x.Hash)}', '{EscapeLiteral(x.Item.Md5Hash)}', '{EscapeLiteral(x.Item.Sha1Hash)}', @configurationVersion )");

            // Puts each tuple on its own line with a leading comma, which keeps the Debug log
            // below readable row by row.
            var csvValues = string.Join(Environment.NewLine + ", ", valueStrings);
            Log.Debug("Configuration Version: " + emailHashConfigurationVersion + "; Hash values used: ");
            Log.Debug(csvValues);

            // In order: create #HashTemp, load the tuples, overwrite the hash columns and set
            // DigestStatus to 1 on matching InventoryItems, give DedupeSession rows whose
            // FamilyPid is in the batch and whose ProcSessId is still 0 the current session, then
            // drop the temp table. The DedupeSession update only touches rows with ProcSessId 0,
            // so rows already tied to a session keep it.
            var sql = $@"
BEGIN
SET NOCOUNT ON;
BEGIN
    CREATE TABLE #HashTemp(
    [InventoryId] [int] NOT NULL PRIMARY KEY,
    [Hash] [nvarchar](50) NOT NULL,
    [Md5Hash] [char](32) NOT NULL,
    [Sha1Hash] [char](40) NOT NULL,
    [EmailHashVersion] [int] NOT NULL);
END
INSERT INTO #HashTemp ( [InventoryId], [Hash], [Md5Hash], [Sha1Hash], [EmailHashVersion] ) VALUES 
{csvValues}

UPDATE ii
SET [Hash] = ht.[Hash],
    [Md5Hash] = ht.[Md5Hash],
    [Sha1Hash] = ht.[Sha1Hash],
    [EmailHashVersion] = ht.[EmailHashVersion],
    [DigestStatus] = 1
FROM [dbo].[InventoryItems] ii
JOIN #HashTemp ht
    ON ii.[Id] = ht.[InventoryId];

UPDATE DS
SET DS.[ProcSessId] = @ProcSessId
FROM [dbo].[DedupeSession] DS
    JOIN #HashTemp ht ON DS.[FamilyPid] = ht.[InventoryId]
WHERE DS.[ProcSessId] = 0;

DROP TABLE #HashTemp;
END
";
            // Negative session ids are sent as 0: with -1 the DedupeSession update sets ProcSessId
            // = 0 on rows that already hold 0, so no session is claimed.
            Action<TransactionQueryExecutor> executor = (tex) =>
            {
                tex.ReturnsNothing()
                    .WithText(sql)
                    .AddIntParameter("@ProcSessId", processingSessionId > -1 ? processingSessionId : 0)
                    .AddIntParameter("@configurationVersion", emailHashConfigurationVersion)
                    .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                    .Execute();
            };

            // Only this write logs on failure; AddEmailHashHistory lets exceptions pass through
            // unlogged.
            try
            {
                Qex.AsTransaction()
                   .Execute(executor);
            }
            catch (Exception e)
            {
                // Logs the whole generated batch, tuples included, so the failing row values can
                // be read from the log.
                Log.Error($"Unable to process batch UPDATE SQL:\r\n{sql}");
                Log.Error($"Error message: {e.ToLogMessage()}");
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
        }

        /// <summary>
        /// Appends one history row per item under a single version number, in one INSERT statement.
        /// Unlike AddEmailHashes, the version is inlined as text, not passed as a parameter. The
        /// same 1000-row VALUES cap applies.
        /// </summary>
        public void AddEmailHashHistory(IEnumerable<HashData> hashData, int emailHashVersionNumber)
        {
            var versionNumber = emailHashVersionNumber.ToString();

            // For version 3 and item 42 with hash abc this yields (42, 3, 'abc'); the hash is the
            // only quoted, escaped value.
            var valueStrings = hashData.Select(x => $"({x.Id.ToString()}, {versionNumber}, '{EscapeLiteral(x.Hash)}')");

            var csvValues = string.Join(Environment.NewLine + ", ", valueStrings);

            // The tuples are concatenated after the verbatim string, so the statement ends right
            // after the last tuple.
            var sql = $@"
SET NOCOUNT ON
INSERT INTO [dbo].[EmailHashHistory] ( [InventoryId], [VersionNumber], [Hash] ) VALUES 
" + csvValues;

            Action<TransactionQueryExecutor> executor = (tex) =>
            {
                tex.ReturnsNothing()
                   .WithText(sql)
                   .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                   .Execute();
            };

            Qex.AsTransaction()
               .Execute(executor);
        }

        /// <summary>
        /// Expands a set of item ids to every email in the same conversations. Only inputs that are
        /// family tops (Id equals FamilyPid) and have a non-empty ConversationId contribute a
        /// conversation. Example: if 7 is a family top in conversation X, and emails 7, 12 and 30
        /// share X, input {7} returns 7, 12 and 30. An input that is an attachment or has an empty
        /// ConversationId yields nothing by itself.
        /// </summary>
        public IEnumerable<int> ExpandEmailThreadIdsOnConversationId(IEnumerable<int> ids)
        {
            return Qex.ReturnsCollection<int>()
                      .WithText(@"
SELECT em.[InventoryId] 
FROM [dbo].[Emails] em WITH (NOLOCK) 
WHERE em.[ConversationId] IN
(
    SELECT e.[ConversationID] FROM [dbo].[Emails] e WITH (NOLOCK) 
    INNER JOIN @idList ids ON ids.[Value] = e.[InventoryId]
    INNER JOIN [dbo].[InventoryItems] ii ON e.[InventoryId]=ii.[id]
    WHERE e.[ConversationId] <> '' AND ii.[Id]=ii.[FamilyPid]
)
")
                      .AddIntListParameter("@idList", ids)
                      .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                      .Execute();
        }

        /// <summary>
        /// Walks the Pid links below itemId with a recursive CTE and returns every descendant, but
        /// not the item itself. Rows come deepest level first, then by DocUri, CompositeName and
        /// EmbedOffset. SQL Server's default recursion limit of 100 levels applies. The LEFT JOIN
        /// to Emails leaves IsEmailDescendant null for non-email children, which ParseHashItem
        /// reads as a nullable boolean.
        /// </summary>
        public IList<HashItem> GetAllChildHashItems(int itemId)
        {
            return Qex.ReturnsCollection(ParseHashItem)
                .WithText(@"
;WITH MyDescendants AS 
(
  SELECT a.Id
  FROM InventoryItems a
  WHERE Id = @ItemId
  UNION ALL
  SELECT a.Id
  FROM InventoryItems a JOIN MyDescendants c ON a.Pid = c.id
)
SELECT [ii].[Id], [ii].[CustodianId], [ii].[EmbedOffset], [ii].[FileCat], [ii].[Filename], [e].[IsEmailDescendant], [ii].[IsCompoundChild],
       [ii].[Lvl], [ii].[Md5Hash], [ii].[Originator], [ii].[Pid], [ii].[Sha1Hash], [ii].[Size], [ii].[SourceId]       
FROM InventoryItems ii
    JOIN MyDescendants ON MyDescendants.Id = [ii].[Id]
    LEFT JOIN Emails e ON [ii].[Id] = [e].[InventoryId]
WHERE [ii].[Id] <> @ItemId
ORDER BY [ii].[Lvl] DESC, [ii].[DocUri] ASC, [ii].[CompositeName], [ii].[EmbedOffset]
")
                .AddIntParameter("@ItemId", itemId)
                .Execute();
        }

        /// <summary>
        /// Reads the summary columns of one email; ParseBasicEmailInfo turns a null Sent into
        /// DateTime.MinValue.
        /// </summary>
        public BasicEmailInfo GetBasicEmailInfoForInventoryItem(int inventoryItemId)
        {
            return Qex.ReturnsScalar(ParseBasicEmailInfo)
                .WithText(@"
SELECT [From], [Subject], [Sent], [To], [Cc], [Bcc], [Attach], [ConversationIndex] 
FROM [dbo].[Emails]
WHERE [InventoryId] = @inventoryItemId
")
                .AddIntParameter("@inventoryItemId", inventoryItemId)
                .Execute();
        }

        /// <summary>
        /// Returns one list of strings per email row, with values in the same order as
        /// hashableColumnList. Each value, including DBNull.Value from a LEFT JOIN miss and the
        /// literal PLACEHOLDER for calculated members, passes through fieldModifier. Rows are
        /// ordered by InventoryId. ids is enumerated both when the SQL is built and again for the
        /// row estimate.
        /// </summary>
        public IList<IList<string>> GetDataForHashing(IEnumerable<int> ids,
                                                       IList<EmailHashMemberValue> hashableColumnList,
                                                       Func<object, string> fieldModifier)
        {
            // The ids are written into the SQL text as an IN list rather than passed as a
            // parameter.
            string sql = GenerateDataHashBaseSql(hashableColumnList, ids);
            return Qex.ReturnsCollection<IList<string>>(r =>
                      {
                          var data = new List<string>();

                          // Reads by ordinal, not by name, because the column set varies with the
                          // configuration; ordinal i matches hashableColumnList[i].
                          for (int i = 0; i < r.FieldCount; i++)
                          {
                              object value = r[i];

                              String valueStr = fieldModifier.Invoke(value);

                              data.Add(valueStr);
                          }
                          return data;
                      })
                      .WithText(sql)
                      .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                      .WithEstimatedNumberReturnedRows(ids.Count())
                      .Execute();
        }

        /// <summary>
        /// The column name cannot be a parameter, so it is bracket-quoted and escaped into the
        /// text, while the id stays a parameter. Returns one value per member row of the list.
        /// </summary>
        public ICollection<string> GetDistributionListValue(int inventoryId, string columnName)
        {
            var sql = $"SELECT [{EscapeIdentifier(columnName)}] FROM [dbo].[DistributionListMembers] WHERE [InventoryId] = @InventoryId";

            return Qex.ReturnsCollection<string>()
                      .WithText(sql)
                      .AddIntParameter("@InventoryId", inventoryId)
                      .Execute();
        }

        /// <summary>
        /// Lowercasing happens before DISTINCT, so Example.com and example.com come back as one
        /// domain. Only emails whose inventory item is filterable count.
        /// </summary>
        public ICollection<string> GetDomainsForFilterableItems()
        {
            return Qex.ReturnsCollection<string>()
                      .WithText(@"
SELECT DISTINCT LOWER(e.[Domain])
FROM [dbo].[Emails] e
JOIN [dbo].[InventoryItems] ii ON e.[InventoryId] = ii.[Id]
WHERE ii.[IsFilterable] = 1
")
                      .Execute();
        }

        /// <summary>
        /// Single-item lookup by InventoryId; the result is built by ParseEmailAppointment from the
        /// columns listed here.
        /// </summary>
        public EmailAppointment GetEmailAppointmentForInventoryItem(int inventoryItemId)
        {
            return Qex.ReturnsScalar(ParseEmailAppointment)
                      .WithText(@"
SELECT [InventoryId], [AppointmentType], [Organizer], [Required], [Optional], [Location], [Resources], [MeetingStatus], 
    [IsRecurring], [IsAllDayEvent], [RecurrencePattern], [RecurrenceType], [AppointmentStart], [AppointmentEnd] 
FROM [dbo].[EmailAppointments]
WHERE [InventoryId] = @inventoryId
")
                      .AddIntParameter("@inventoryId", inventoryItemId)
                      .Execute();
        }

        /// <summary>
        /// Batch form of the lookup above, joined to the id-list parameter. The row estimate
        /// assumes at most one appointment per id.
        /// </summary>
        public ICollection<EmailAppointment> GetEmailAppointmentsForInventoryItems(IEnumerable<int> inventoryItemIds)
        {
            return Qex.ReturnsCollection(ParseEmailAppointment)
                      .WithText(@"
SELECT [InventoryId], [AppointmentType], [Organizer], [Required], [Optional], [Location], [Resources], [MeetingStatus], 
    [IsRecurring], [IsAllDayEvent], [RecurrencePattern], [RecurrenceType], [AppointmentStart], [AppointmentEnd] 
FROM [dbo].[EmailAppointments] ea
JOIN @inventoryIds iis ON ea.[InventoryId] = iis.[Value]
")
                      .AddIntListParameter("@inventoryIds", inventoryItemIds)
                      .WithEstimatedNumberReturnedRows(inventoryItemIds.Count())
                      .Execute();
        }

        /// <summary>
        /// Only InventoryId is read as a non-nullable int; every other contact field may be null.
        /// </summary>
        public EmailContact GetEmailContactForInventoryItem(int inventoryItemId)
        {
            return Qex.ReturnsScalar(ParseEmailContact)
                      .WithText(@"
SELECT [InventoryId], [DisplayName], [DisplayNamePrefix], [BusinessAddress], [BusinessPhone], [BusinessPhone2], [BusinessHomePage], [BusinessFax], 
    [Company], [CompanyMainPhone], [OfficeLocation], [DepartmentName], [ManagerName], [JobTitle], [AssistantName], [AssistantPhone], [GovernmentId], 
    [HomeAddress], [HomeFax], [HomePhone], [HomePhone2], [CellularPhone], [OtherAddress], [PersonalHomePage], [InstantMessengerAddress], [Spouse], [Birthday], [WeddingAnniversary], 
    [CustomerId], [ContactEmail], [ContactEmailDisplayAs], [ContactEmail2], [ContactEmail2DisplayAs], [ContactEmail3], [ContactEmail3DisplayAs] 
FROM [dbo].[EmailContacts]
WHERE [InventoryId] = @inventoryId
")
                      .AddIntParameter("@inventoryId", inventoryItemId)
                      .Execute();
        }

        /// <summary>
        /// SELECT * works because ParseEmail reads each column by name, so column order in the
        /// table does not matter.
        /// </summary>
        public Email GetEmailForInventoryItem(int inventoryItemId)
        {
            return Qex.ReturnsScalar(ParseEmail)
                      .WithText(@"
SELECT *
FROM [dbo].[Emails]
WHERE [InventoryId] = @inventoryItemId
")
                      .AddIntParameter("@inventoryItemId", inventoryItemId)
                      .Execute();
        }

        public EmailJournal GetEmailJournalForInventoryItem(int inventoryItemId)
        {
            return Qex.ReturnsScalar(ParseEmailJournal)
                      .WithText(@"
SELECT [InventoryId], [JournalType], [JournalTypeDescription], [StartTime], [EndTime] 
FROM [dbo].[EmailJournals]
WHERE [InventoryId] = @inventoryId
")
                      .AddIntParameter("@inventoryId", inventoryItemId)
                      .Execute();
        }

        /// <summary>
        /// Keyset paging: pass the last InventoryId from the previous page to get up to 10000 more
        /// in id order. With ids 1 to 25000, calls with 0, 10000 and 20000 return 10000, 10000 and
        /// 5000 rows; an empty result means no ids remain above the value passed.
        /// </summary>
        public ICollection<EmailRecipientsInfo> GetEmailRecipients(int lastInventoryConversant)
        {
            return Qex.ReturnsCollection(ParseEmailRecipientsInfo)
                      .WithText(@"
SELECT TOP (10000) [InventoryId], [From], [To], [CC], [BCC]
FROM [dbo].[Emails]
WHERE [InventoryId] > @lastInventoryConversant
ORDER BY [InventoryId]
")
                      .AddIntParameter("@lastInventoryConversant", lastInventoryConversant)
                      .Execute();
        }

        public ICollection<Email> GetEmailsForInventoryItems(IEnumerable<int> inventoryItemIds)
        {
            return Qex.ReturnsCollection(ParseEmail)
                      .WithText(@"
SELECT * 
FROM [dbo].[Emails] e
JOIN @inventoryIds iis ON e.[InventoryId] = iis.[Value]
")
                      .AddIntListParameter("@inventoryIds", inventoryItemIds)
                      .WithEstimatedNumberReturnedRows(inventoryItemIds.Count())
                      .Execute();
        }

        public EmailTask GetEmailTaskForInventoryItem(int inventoryItemId)
        {
            return Qex.ReturnsScalar(ParseEmailTask)
                      .WithText(@"
SELECT [InventoryId], [IsTeamTask], [IsTaskCompleted], [PercentComplete], [ActualWork], [TotalWork], 
    [DueDate], [StartDate], [CompletedDate], [CommonStartTime], [CommonEndTime], 
    [Delegator], [DelegationState], [Owner], [Ownership], [Status], [Companies], [Priority], [TaskType] 
FROM [dbo].[EmailTasks]
WHERE [InventoryId] = @inventoryId
")
                      .AddIntParameter("@inventoryId", inventoryItemId)
                      .Execute();
        }

        /// <summary>
        /// Names come back in SortOrder, the order of the configured hash members.
        /// </summary>
        public IEnumerable<string> GetHashConfigurationDisplayNames()
        {
            return Qex.ReturnsCollection<string>()
                      .WithText(@"
SELECT hmv.[DisplayName]
FROM [dbo].[EmailHashMemberValues] hmv
  JOIN [dbo].[EmailHashConfigurationMembers] hcm ON hmv.[Id] = hcm.[MemberId]
ORDER BY hcm.[SortOrder]
")
                      .Execute();
        }

        /// <summary>
        /// Same columns and nullable handling as GetAllChildHashItems, but only for the given ids,
        /// ordered by Id.
        /// </summary>
        public IList<HashItem> GetHashItems(IEnumerable<int> inventoryIDs)
        {
            return Qex.ReturnsCollection(ParseHashItem)
                .WithText(@"
SELECT [ii].[Id], [ii].[CustodianId], [ii].[EmbedOffset], [ii].[FileCat], [ii].[Filename], [e].[IsEmailDescendant], [ii].[IsCompoundChild],
       [ii].[Lvl], [ii].[Md5Hash], [ii].[Originator], [ii].[Pid], [ii].[Sha1Hash], [ii].[Size], [ii].[SourceId]       
FROM InventoryItems ii
JOIN @InventoryIds iis ON iis.[Value] = ii.[Id]
LEFT JOIN Emails e ON [ii].[Id] = [e].[InventoryId]
ORDER BY [ii].[Id];
")
                .AddIntListParameter("@InventoryIds", inventoryIDs)
                .WithEstimatedNumberReturnedRows(inventoryIDs.Count())
                .Execute();
        }

        /// <summary>
        /// Internal rather than private, so other types in the assembly can reuse it. A null Sent
        /// becomes DateTime.MinValue instead of null, so callers must treat MinValue as no date.
        /// </summary>
        internal static BasicEmailInfo ParseBasicEmailInfo(DbDataReader r)
        {
            return new BasicEmailInfo
            {
                From = r.GetString("From"),
                Subject = r.GetString("Subject"),
                Sent = r.GetDateTimeNullable("Sent") ?? DateTime.MinValue,
                To = r.GetString("To"),
                Cc = r.GetString("Cc"),
                Bcc = r.GetString("Bcc"),
                Attachments = r.GetString("Attach"),
                ConversationIndex = r.GetString("ConversationIndex"),
            };
        }

        /// <summary>
        /// Columns read with the *Nullable getters may hold NULL; the others are read with getters
        /// that expect a value.
        /// </summary>
        private static Email ParseEmail(DbDataReader r)
        {
            return new Email
            {
                Attach = r.GetString("Attach"),
                BCC = r.GetString("BCC"),
                Categories = r.GetStringNullable("Categories"),
                CC = r.GetString("CC"),
                CodePage = r.GetInt64("CodePage"),
                ContentHash = r.GetString("ContentHash"),
                ConversationID = r.GetString("ConversationID"),
                ConversationTopic = r.GetString("ConversationTopic"),
                DelivReceipt = r.GetBoolean("DelivReceipt"),
                Domain = r.GetString("Domain"),
                EmailClient = r.GetString("EmailClient"),
                EntryId = r.GetString("EntryId"),
                FlagDueBy = r.GetDateTimeNullable("FlagDueBy"),
                FlagIcon = r.GetByte("FlagIcon"),
                FlagStatus = r.GetStringNullable("FlagStatus"),
                From = r.GetString("From"),
                Headers = r.GetString("Headers"),
                IconIndex = r.GetInt64("IconIndex"),
                Importance = r.GetByte("Importance"),
                InReplyToID = r.GetString("InReplyToID"),
                IntMsgId = r.GetString("IntMsgId"),
                InventoryId = r.GetInt32("InventoryId"),
                IsEmailDescendant = r.GetBoolean("IsEmailDescendant"),
                IsInsert = r.GetBoolean("IsInsert"),
                IsPrivate = r.GetBoolean("IsPrivate"),
                Keywords = r.GetStringNullable("Keywords"),
                Label = r.GetInt64("Label"),
                LastVerbExecuted = r.GetStringNullable("LastVerbExecuted"),
                LastVerbExecutionTime = r.GetDateTimeNullable("LastVerbExecutionTime"),
                MsgClass = r.GetString("MsgClass"),
                ReadReceipt = r.GetBoolean("ReadReceipt"),
                Received = r.GetDateTimeNullable("Received"),
                Sensitivity = r.GetByte("Sensitivity"),
                Sent = r.GetDateTimeNullable("Sent"),
                Subject = r.GetString("Subject"),
                SubjectPrefix = r.GetStringNullable("SubjectPrefix"),
                To = r.GetString("To"),
                UnRead = r.GetBoolean("UnRead"),
                UnSent = r.GetBoolean("UnSent"),
            };
        }

        private static EmailAppointment ParseEmailAppointment(DbDataReader r)
        {
            return new EmailAppointment
            {
                InventoryId = r.GetInt32("InventoryId"),
                AppointmentType = r.GetStringNullable("AppointmentType"),
                Organizer = r.GetString("Organizer"),
                Required = r.GetString("Required"),
                Optional = r.GetString("Optional"),
                Location = r.GetString("Location"),
                Resources = r.GetStringNullable("Resources"),
                MeetingStatus = r.GetStringNullable("MeetingStatus"),
                IsRecurring = r.GetBoolean("IsRecurring"),
                IsAllDayEvent = r.GetBoolean("IsAllDayEvent"),
                RecurrencePattern = r.GetStringNullable("RecurrencePattern"),
                RecurrenceType = r.GetStringNullable("RecurrenceType"),
                AppointmentStart = r.GetDateTimeNullable("AppointmentStart"),
                AppointmentEnd = r.GetDateTimeNullable("AppointmentEnd")
            };
        }

        private static EmailContact ParseEmailContact(DbDataReader r)
        {
            return new EmailContact
            {
                InventoryId = r.GetInt32("InventoryId"),
                Birthday = r.GetDateTimeNullable("Birthday"),
                WeddingAnniversary = r.GetDateTimeNullable("WeddingAnniversary"),
                DisplayName = r.GetStringNullable("DisplayName"),
                DisplayNamePrefix = r.GetStringNullable("DisplayNamePrefix"),
                BusinessAddress = r.GetStringNullable("BusinessAddress"),
                BusinessPhone = r.GetStringNullable("BusinessPhone"),
                BusinessPhone2 = r.GetStringNullable("BusinessPhone2"),
                BusinessHomePage = r.GetStringNullable("BusinessHomePage"),
                BusinessFax = r.GetStringNullable("BusinessFax"),
                Company = r.GetStringNullable("Company"),
                CompanyMainPhone = r.GetStringNullable("CompanyMainPhone"),
                OfficeLocation = r.GetStringNullable("OfficeLocation"),
                HomeAddress = r.GetStringNullable("HomeAddress"),
                HomeFax = r.GetStringNullable("HomeFax"),
                HomePhone = r.GetStringNullable("HomePhone"),
                HomePhone2 = r.GetStringNullable("HomePhone2"),
                CellularPhone = r.GetStringNullable("CellularPhone"),
                GovernmentId = r.GetStringNullable("GovernmentId"),
                DepartmentName = r.GetStringNullable("DepartmentName"),
                ManagerName = r.GetStringNullable("ManagerName"),
                JobTitle = r.GetStringNullable("JobTitle"),
                OtherAddress = r.GetStringNullable("OtherAddress"),
                AssistantName = r.GetStringNullable("AssistantName"),
                AssistantPhone = r.GetStringNullable("AssistantPhone"),
                PersonalHomePage = r.GetStringNullable("PersonalHomePage"),
                InstantMessengerAddress = r.GetStringNullable("InstantMessengerAddress"),
                Spouse = r.GetStringNullable("Spouse"),
                CustomerId = r.GetStringNullable("CustomerId"),
                ContactEmail = r.GetStringNullable("ContactEmail"),
                ContactEmailDisplayAs = r.GetStringNullable("ContactEmailDisplayAs"),
                ContactEmail2 = r.GetStringNullable("ContactEmail2"),
                ContactEmail2DisplayAs = r.GetStringNullable("ContactEmail2DisplayAs"),
                ContactEmail3 = r.GetStringNullable("ContactEmail3"),
                ContactEmail3DisplayAs = r.GetStringNullable("ContactEmail3DisplayAs")
            };
        }

        /// <summary>
        /// Maps an EmailHashHistory row, including the HashCreated timestamp, which
        /// AddEmailHashHistory does not supply.
        /// </summary>
        private static EmailHashHistory ParseEmailHashHistory(DbDataReader r)
        {
            return new EmailHashHistory
            {
                Id = r.GetInt32("Id"),
                InventoryId = r.GetInt32("InventoryId"),
                Hash = r.GetString("Hash"),
                HashCreated = r.GetDateTime("HashCreated"),
                VersionNumber = r.GetInt32("VersionNumber")
            };
        }

        private static EmailJournal ParseEmailJournal(DbDataReader r)
        {
            return new EmailJournal
            {
                InventoryId = r.GetInt32("InventoryId"),
                JournalType = r.GetString("JournalType"),
                JournalTypeDescription = r.GetString("JournalTypeDescription"),
                StartTime = r.GetDateTimeNullable("StartTime"),
                EndTime = r.GetDateTimeNullable("EndTime")
            };
        }

        private static EmailRecipientsInfo ParseEmailRecipientsInfo(DbDataReader r)
        {
            return new EmailRecipientsInfo
            {
                InventoryItemId = r.GetInt32("InventoryId"),
                From = r.GetString("From"),
                To = r.GetString("To"),
                CC = r.GetString("CC"),
                BCC = r.GetString("BCC"),
            };
        }

        private static EmailTask ParseEmailTask(DbDataReader r)
        {
            return new EmailTask
            {
                InventoryId = r.GetInt32("InventoryId"),
                IsTeamTask = r.GetBoolean("IsTeamTask"),
                IsTaskCompleted = r.GetBoolean("IsTaskCompleted"),
                PercentComplete = r.GetDouble("PercentComplete"),
                ActualWork = r.GetInt64("ActualWork"),
                TotalWork = r.GetInt64("TotalWork"),
                DueDate = r.GetDateTimeNullable("DueDate"),
                StartDate = r.GetDateTimeNullable("StartDate"),
                CompletedDate = r.GetDateTimeNullable("CompletedDate"),
                CommonStartTime = r.GetDateTimeNullable("CommonStartTime"),
                CommonEndTime = r.GetDateTimeNullable("CommonEndTime"),
                Delegator = r.GetStringNullable("Delegator"),
                DelegationState = r.GetStringNullable("DelegationState"),
                Owner = r.GetStringNullable("Owner"),
                Ownership = r.GetStringNullable("Ownership"),
                Status = r.GetStringNullable("Status"),
                Companies = r.GetStringNullable("Companies"),
                Priority = r.GetStringNullable("Priority"),
                TaskType = r.GetStringNullable("TaskType"),
            };
        }

        /// <summary>
        /// IsEmailDescendant and IsCompoundChild use nullable getters because the Emails LEFT JOIN
        /// can leave them NULL.
        /// </summary>
        private static HashItem ParseHashItem(DbDataReader r)
        {
            return new HashItem
            {
                Id = r.GetInt32("Id"),
                CustodianId = r.GetInt32("CustodianId"),
                EmbedOffset = r.GetInt32("EmbedOffset"),
                FileCat = r.GetInt32("FileCat"),
                Filename = r.GetString("Filename"),
                IsEmailDescendant = r.GetBooleanNullable("IsEmailDescendant"),
                IsCompoundChild = r.GetBooleanNullable("IsCompoundChild"),
                Lvl = r.GetInt32("Lvl"),
                Md5Hash = r.GetString("Md5Hash"),
                Originator = r.GetInt32("Originator"),
                Pid = r.GetInt32("Pid"),
                Sha1Hash = r.GetString("Sha1Hash"),
                Size = r.GetInt64("Size"),
                SourceId = r.GetInt32("SourceId")
            };
        }

        /// <summary>
        /// Doubles single quotes for a T-SQL string literal: O'Neil becomes O''Neil. Null stays
        /// null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets for a bracket-quoted name: a]b becomes a]]b, so it is read as
        /// [a]]b].
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name?.Replace("]", "]]");
        }

        /// <summary>
        /// Builds the SELECT for GetDataForHashing. Example: members Emails.Subject,
        /// EmailAppointments.Location and one calculated value give SELECT [Emails].[Subject],
        /// [EmailAppointments].[Location], 'PLACEHOLDER' FROM [dbo].[Emails], one LEFT JOIN to
        /// EmailAppointments on InventoryId, then WHERE ... IN (5, 9) ORDER BY InventoryId.
        /// </summary>
        private string GenerateDataHashBaseSql(IList<EmailHashMemberValue> hashableColumnList, IEnumerable<int> ids)
        {
            // With no members there is nothing to select, so an empty string is returned instead
            // of SQL.
            if (hashableColumnList.Count == 0)
            {
                return string.Empty;
            }

            var tablesToJoin = new List<string>();
            var sql = new StringBuilder("SELECT ");
            var hashValues = new List<string>();
            foreach (var prop in hashableColumnList)
            {
                // Calculated members have no column, so a literal keeps their slot and the ordinal
                // alignment with hashableColumnList.
                if (prop.IsCalculatedValue())
                {
                    hashValues.Add("'PLACEHOLDER'");
                }
                else
                {
                    hashValues.Add("[" + EscapeIdentifier(prop.TableName) + "].[" + EscapeIdentifier(prop.ColumnName) + "]");

                    // Emails is already the FROM table, and each other table is joined once
                    // however many of its columns are used; the check compares names exactly,
                    // including case.
                    if (!tablesToJoin.Contains(prop.TableName) && prop.TableName != "Emails")
                    {
                        tablesToJoin.Add(prop.TableName);
                    }
                }
            }
            sql.AppendLine(string.Join(", ", hashValues));
            sql.AppendLine("FROM [dbo].[Emails]");
            foreach (var tableName in tablesToJoin)
            {
                var safeTableName = EscapeIdentifier(tableName);
                // LEFT JOIN keeps emails with no row in the joined table, and those columns read
                // as DBNull.Value.
                sql.AppendLine("LEFT JOIN [dbo].[" + safeTableName + "] ON [dbo].[Emails].[InventoryId] = [dbo].[" + safeTableName + "].[InventoryId]");
            }
            sql.AppendLine("WHERE [dbo].[Emails].[InventoryId] IN (");
            // For ids {5, 9} this writes 5, a newline and , 9 into the IN list.
            sql.AppendLine(string.Join<int>(Environment.NewLine + ", ", ids));
            sql.Append(@") ORDER BY [dbo].[Emails].[InventoryId]");

            string result = sql.ToString();
            Log.Debug("...SQL:");
            Log.Debug(result);
            return result;
        }
    }
}
