/*
 * Writes analyzer results for one root inventory item, and for the documents expanded from it,
 * into the case's SQL Server database, and queues follow-up processing for them. Reset first binds
 * a root item and a fresh AnalyzerAttachManager. WriteExpandedDocuments then inserts each child
 * through InsertAttachment, UpdateTopLevelDocument finalizes the root row, and
 * DequeueAndUpdateAsAnalyzed deletes the queue entry and marks the item analyzed. CreateCommand
 * builds each document's write as one T-SQL batch from SQL templates and long-lived SqlParameter
 * dictionaries whose values are overwritten for every document. Because those parameter objects
 * are reused, each command's parameter collection is cleared after execution so the next command
 * can take them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IXVARO.Dps.Mail;
using IXVARO.Dps;
using IXVARO.Dps.Mail.Meta;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.FileIdentification;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using VELMELIA.WorkflowEngine;
using Microsoft.Data.SqlClient;
using IXVARO.Eda.Filters;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using Newtonsoft.Json;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using System.Data.Common;

namespace IXVARO.Eda.Processes.Analysis
{
    /// <summary>
    /// ConnectionString, ExecuteNonQuery, ExecuteScalar, MaxRetries, LongCommandTimeout and the
    /// RetryEvaluator hook come from DataManagerBase. One instance holds per-root state
    /// (Rootdocument, the attach manager, CurrentDocumentName) and per-writer state (write
    /// counters, filter sets, parameter dictionaries), so it works through one root at a time.
    /// Nothing in it synchronizes access to that shared state.
    /// </summary>
    public class AnalyzerWriter : DataManagerBase
    {
        #region Private Members

        #region Sql Strings

        #region UpdateSourceCounters

        private static string UpdateSourceCounters_Sql = @"
UPDATE [dbo].[Sources] SET 
    [Analyzed] = [Analyzed] + @AnalyzedCount,
    [AnalysisYield] = [AnalysisYield] + @AnalysisYieldCount,
    [AnalysisYieldSize] = [AnalysisYieldSize] + @AnalysisYieldSize,
    [Nisted] = [Nisted] + @NistCount,
    [CustomFileHashes] = [CustomFileHashes] + @CustomFileHashCount,
    [Mailstores] = [Mailstores] + @MailStoreCount,
    [Archives] = [Archives] + @ArchiveCount,
    [ArchiveFiles] = [ArchiveFiles] + @ArchiveFileCount,
    [ForensicImages] = [ForensicImages] + @ForensicImageCount,
    [ForensicImageAttachments] = [ForensicImageAttachments] + @ForensicImageFilesCount,
    [Emails] = [Emails] + @EmailCount,
    [EmailAttachments] = [EmailAttachments] + @EmailAttachmentCount
WHERE [Id]=@SourceId;
";

        #endregion

        #region AnalysisQueueItems

        private static string _queueForIndexing_Sql = "INSERT INTO [dbo].[IndexerQueueItems] ([InventoryId],[ProcSessId]) VALUES (@InventoryId, @ProcSessId);";

        private static string _queueForOcrSql = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId],[CfgId],[Process],[ProcSessId]) VALUES (@InventoryId, @ContainerId, " + ((int)IXVARO.EdaData.Processes.OCR).ToString() + ", @ProcSessId);";
        private static string _queueOcrByContainerSql = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId],[CfgId],[Process],[ProcSessId]) VALUES (@InventoryId, @ContainerId, " + ((int)IXVARO.EdaData.Processes.OcrByContainer).ToString() + ", @ProcSessId); ";
        /// <summary>
        /// The language-identification and hashing entries carry no CfgId. IsEligibleForLangId and
        /// the isHashableItem branch in CreateCommand decide which of them a batch receives.
        /// </summary>
        private static string _queueForLangId_Sql = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId],[Process],[ProcSessId]) VALUES (@InventoryId, " + ((int)IXVARO.EdaData.Processes.LanguageIdentification).ToString() + ", @ProcSessId);";
        private static string _queueForEmailHashingSql = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId],[Process],[ProcSessId]) VALUES (@InventoryId, " + ((int)IXVARO.EdaData.Processes.EmailHashing).ToString() + ", @ProcSessId);";
        private static string _queueForCommunicationHashingSql = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId],[Process],[ProcSessId]) VALUES (@InventoryId, " + ((int)IXVARO.EdaData.Processes.CommunicationHashing).ToString() + ", @ProcSessId);";
        private static string _queueForEDLCompatSql = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId],[CfgId],[Process],[ProcSessId]) VALUES (@InventoryId, @ContainerId, " + ((int)IXVARO.EdaData.Processes.EDLCompatibility).ToString() + ", @ProcSessId);";
        private static string _queueForEDLCompatByContainerSql = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId],[CfgId],[Process],[ProcSessId]) VALUES (@InventoryId, @ContainerId, " + ((int)IXVARO.EdaData.Processes.EDLCompatibilityByContainer).ToString() + ", @ProcSessId);";

        private static string _queueForAnalysis_Sql = @"
            INSERT INTO [dbo].[AnalyzerQueueItems]
                ([InventoryId], [SourceId], [AnalysisAction], [CfgId], [AdditionalData], [ProcSessId])
            VALUES
                (@InventoryId, @SourceId, @AnalysisAction, @CfgId, @AdditionalData, @ProcSessId);";

        /// <summary>
        /// DequeueAndUpdateAsAnalyzed sends this delete followed by _setItemAsAnalyzedSql in one
        /// batch, so the row being removed is already gone when the existence check runs.
        /// </summary>
        private const string _deleteAnalyzerQueueItemSql = @"DELETE FROM [dbo].[AnalyzerQueueItems] WHERE [Id] = @AnalyzerQueueId;";

        /// <summary>
        /// Analyzed becomes 1 only when no AnalyzerQueueItems row still references the item. A
        /// container with chunk entries still queued therefore stays unanalyzed until the last
        /// entry is dequeued.
        /// </summary>
        private const string _setItemAsAnalyzedSql = @"
IF NOT EXISTS (SELECT 1 FROM [dbo].[AnalyzerQueueItems] WHERE [InventoryId] = @InventoryId)
BEGIN
    UPDATE [dbo].[InventoryItems] SET [Analyzed] = 1 WHERE [Id] = @InventoryId
END
";

        /// <summary>
        /// WriteContainerChunkAnalyzerQueueItems uses this to clear Analyzed on a nested container
        /// before queuing its chunks. _setItemAsAnalyzedSql sets the flag back only after every
        /// chunk row for that item has been deleted.
        /// </summary>
        private const string _setItemAsNotAnalyzedSql = @"UPDATE [dbo].[InventoryItems] SET [Analyzed] = 0 WHERE [Id] = @InventoryId";

        #endregion

        #region FinalizeRoot

        /// <summary>
        /// The field is static but is assigned in PrepareCommands, so every new instance rebuilds
        /// it. The text embeds the container file type lists, which makes it a computed string
        /// rather than a constant.
        /// </summary>
        private static string FinalizeRoot_Sql;
        #endregion

        #region InsertExpandedItem

        private static string InsertExpandedItem_Sql;
        #endregion
        #region InsertEdoc

        /// <summary>
        /// CreateCommand places this directly before _insertEdoc_Sql, and only for Notes-store
        /// items. A T-SQL IF without BEGIN/END governs just the next statement, so only the
        /// EDocuments insert is skipped when a row already exists for the item. The rest of the
        /// batch runs either way.
        /// </summary>
        private const string _edocExistCheck_Sql = "IF NOT EXISTS (SELECT 1 FROM [dbo].[EDocuments] WITH(NOLOCK) WHERE [InventoryId] = @InventoryId)";
        private const string _insertEdoc_Sql = @"
INSERT INTO [dbo].[EDocuments]
(
    [InventoryId], [FsTitle], [FsSubject], [FsCategory], [FsKeywords], [FsComments], 
    [FsSource], [FsAuthor], [FsRevision], [DocTitle], [DocSubject], [DocCategory], [DocKeywords], [DocComments], 
    [DocOrganization], [DocSource], [DocApplicationName], [DocTemplate], [DocAuthor], [DocLastAuthor], [DocRevision], 
    [DocCreated], [DocLastMod], [DocLastPrint], [DateSource], [DocHasComments], [DocHasTrackedChanges], [DocHasHiddenRowsCols],
    [DocHasHiddenSheets],[DocHasHiddenText], [DocHasHiddenSlides], [DocHasSpeakerNotes], [DocHasImages]
)
VALUES
(
    @InventoryId, @FsTitle, @FsSubject, @FsCategory, @FsKeywords, @FsComments, 
    @FsSource, @FsAuthor, @FsRevision, @DocTitle, @DocSubject, @DocCategory, @DocKeywords, @DocComments, 
    @DocOrganization, @DocSource, @DocApplicationName, @DocTemplate, @DocAuthor, @DocLastAuthor, @DocRevision, 
    @DocCreated, @DocLastMod, @DocLastPrint, @DateSource, @DocHasComments, @DocHasTrackedChanges, @DocHasHiddenRowsCols,
    @DocHasHiddenSheets, @DocHasHiddenText, @DocHasHiddenSlides, @DocHasSpeakerNotes, @DocHasImages
);";

        #endregion

        private const string _insertCustomPropSql = @"
INSERT INTO [dbo].[CustomProps] 
(
    [InventoryId], [FieldName],[FieldValue]
)
VALUES 
(   
    @InventoryId, {0}, {1}
);
";

        #region InsertEmail

        private const string _insertEmail_Sql = @"
INSERT INTO [dbo].[Emails]
(
    [InventoryId], [UnRead], [UnSent], [ReadReceipt], [DelivReceipt], [IsPrivate], [IsInsert], [IsEmailDescendant], 
    [Importance], [Sensitivity], [FlagIcon], [Label], [IconIndex], [CodePage], [Subject], [From], [Domain], [To], [CC], [BCC], 
    [Attach], [EmailClient], [EntryId], [ConversationTopic], [ConversationIndex], [ConversationID], [InReplyToID], 
    [IntMsgId], [MsgClass], [Headers], [ContentHash], [Sent], [Received], [LastVerbExecutionTime], [FlagDueBy], [Categories], [Keywords], 
    [SubjectPrefix], [LastVerbExecuted], [FlagStatus]
)
VALUES
(
    @InventoryId, @UnRead, @UnSent, @ReadReceipt, @DelivReceipt, @IsPrivate, @IsInsert, @IsEmailDescendant, 
    @Importance, @Sensitivity, @FlagIcon, @Label, @IconIndex, @CodePage, @Subject, @From, @Domain, @To, @CC, @BCC, 
    @Attach, @EmailClient, @EntryId, @ConversationTopic, @ConversationIndex, @ConversationID, @InReplyToID, 
    @IntMsgId, @MsgClass, @Headers, @ContentHash, @Sent, @Received, @LastVerbExecutionTime, @FlagDueBy, @Categories, @Keywords, 
    @SubjectPrefix, @LastVerbExecuted, @FlagStatus
);
";

        #endregion

        #region InsertCommunication

        /// <summary>
        /// CreateCommand appends this only when the item's SuperType is Communication and the item
        /// was not diverted to the analysis queue. PopulateCommunicationParameters supplies the
        /// values.
        /// </summary>
        private const string _insertCommunication_Sql = @"
INSERT INTO [dbo].[CommunicationItems]
           ([InventoryId]
           ,[EntryId]
           ,[CommunicationType]
           ,[Imei]
           ,[DailyThreadId]
           ,[MasterThreadId]
           ,[Application]
           ,[Subject]
           ,[From]
           ,[ContactFrom]
           ,[To]
           ,[ContactTo]
           ,[DateSent]
           ,[CallDuration]
           ,[Status]
           ,[Deleted])
     VALUES
           (@InventoryId
           ,@EntryId
           ,@CommunicationType
           ,@Imei
           ,@DailyThreadId
           ,@MasterThreadId
           ,@Application
           ,@Subject
           ,@From
           ,@ContactFrom
           ,@To
           ,@ContactTo
           ,@DateSent
           ,@CallDuration
           ,@Status
           ,@Deleted);
";
        #endregion

        #region InsertEmailAppointment

        /// <summary>
        /// This is appended whenever IsEmailAppointment matches. That test covers Note and Unknown
        /// message mappings as well as appointments and meeting requests, so messages under those
        /// mappings also get a row here.
        /// </summary>
        private const string _insertEmailAppointmentSql = @"
INSERT INTO [dbo].[EmailAppointments]
(
    [InventoryId], [IsAllDayEvent], [IsRecurring], [Organizer], [Location], [Required], 
    [Optional], [AppointmentStart], [AppointmentEnd], [RecurrenceType], [RecurrencePattern], 
    [MeetingStatus], [Resources], [AppointmentType]
)
VALUES
(
    @InventoryId, @IsAllDayEvent, @IsRecurring, @Organizer, @Location, @Required, 
    @Optional, @AppointmentStart, @AppointmentEnd, @RecurrenceType, @RecurrencePattern, 
    @MeetingStatus, @Resources, @AppointmentType
)
";

        #endregion

        #region InsertEmailContact

        /// <summary>
        /// This is appended only for items whose MessageClassMapping is Contact. Every text value
        /// first passes through SanitizeMetadata in PopulateEmailContactParameters.
        /// </summary>
        private const string _insertEmailContactSql = @"
INSERT INTO [dbo].[EmailContacts]
(
    [InventoryId], [Birthday], [WeddingAnniversary], [DisplayName], [DisplayNamePrefix], [BusinessAddress],
    [BusinessPhone], [BusinessPhone2], [BusinessHomePage], [BusinessFax], [Company], [CompanyMainPhone], [OfficeLocation], 
    [HomeAddress], [HomeFax], [HomePhone], [HomePhone2], [CellularPhone], [GovernmentId], [DepartmentName], [ManagerName], 
    [JobTitle], [OtherAddress], [AssistantName], [AssistantPhone], [PersonalHomePage], [InstantMessengerAddress], [Spouse], 
    [CustomerId], [ContactEmail], [ContactEmailDisplayAs], [ContactEmail2], [ContactEmail2DisplayAs], [ContactEmail3], [ContactEmail3DisplayAs]
)
VALUES
(
    @InventoryId, @Birthday, @WeddingAnniversary, @DisplayName, @DisplayNamePrefix, @BusinessAddress,
    @BusinessPhone, @BusinessPhone2, @BusinessHomePage, @BusinessFax, @Company, @CompanyMainPhone, @OfficeLocation, 
    @HomeAddress, @HomeFax, @HomePhone, @HomePhone2, @CellularPhone, @GovernmentId, @DepartmentName, @ManagerName, 
    @JobTitle, @OtherAddress, @AssistantName, @AssistantPhone, @PersonalHomePage, @InstantMessengerAddress, @Spouse, 
    @CustomerId, @ContactEmail, @ContactEmailDisplayAs, @ContactEmail2, @ContactEmail2DisplayAs, @ContactEmail3, @ContactEmail3DisplayAs
)
";

        #endregion

        #region InsertEmailJournal

        /// <summary>
        /// This is appended only for Journal-mapped items. Start and end times go through
        /// ToSqlDateTime before binding.
        /// </summary>
        private const string _insertEmailJournalSql = @"
INSERT INTO [dbo].[EmailJournals]
(
    [InventoryId], [StartTime], [EndTime], [JournalType], [JournalTypeDescription]
)
VALUES
(
    @InventoryId, @StartTime, @EndTime, @JournalType, @JournalTypeDescription
);
";

        #endregion

        #region InsertNotesAccount

        /// <summary>
        /// The Notes account, group and rule inserts are written only when the matching
        /// ContainsData check finds at least one non-empty field, so empty data objects add no
        /// rows.
        /// </summary>
        private const string _insertNotesAccountSql = @"
INSERT INTO [dbo].[LotusNotesAccounts]
(
    [InventoryId], [Author], [Name], [Server], [LoginName], [Protocol]
)
VALUES
(
    @InventoryId, @Author, @Name, @Server, @LoginName, @Protocol
)
";

        #endregion

        #region InsertNotesGroup

        private const string _insertNotesGroupSql = @"
INSERT INTO [dbo].[LotusNotesGroups]
(
    [InventoryId], [ListName], [GroupType], [ListDescription], [ListOwner]
)
VALUES
(
    @InventoryId, @ListName, @GroupType, @ListDescription, @ListOwner
);
";

        #endregion

        #region InsertNotesRule

        private const string _insertNotesRuleSql = @"
INSERT INTO [dbo].[LotusNotesRules]
(
    [InventoryId], [IsEnabled], [Conditions], [Actions], [Exceptions]
)
VALUES
(
    @InventoryId, @IsEnabled, @Conditions, @Actions, @Exceptions
);
";

        #endregion

        #region InsertEmailTask

        /// <summary>
        /// This is appended only for Task-mapped items. Work figures are BIGINT, percent complete
        /// is FLOAT and every date is converted with ToSqlDateTime.
        /// </summary>
        private const string _insertEmailTaskSql = @"
INSERT INTO [dbo].[EmailTasks]
(
    [InventoryId], [IsTeamTask], [IsTaskCompleted], [PercentComplete], [ActualWork], [TotalWork],
    [DueDate], [StartDate], [CompletedDate], [CommonStartTime], [CommonEndTime], 
    [Delegator], [DelegationState], [Owner], [Ownership], [Status], [Companies], [Priority], [TaskType]
)
VALUES
(
    @InventoryId, @IsTeamTask, @IsTaskCompleted, @PercentComplete, @ActualWork, @TotalWork,
    @DueDate, @StartDate, @CompletedDate, @CommonStartTime, @CommonEndTime, 
    @Delegator, @DelegationState, @Owner, @Ownership, @Status, @Companies, @Priority, @TaskType
);
";

        #endregion

        #region InsertContent

        private static string InsertContent_Sql = @"INSERT INTO [dbo].[ContentItems] 
                        (InventoryId, ContentSize, FileStorage, Content, Source, NearDupeStatus, EmailThreadStatus, Headers)
                    VALUES 
                        (@InventoryId, @ContentSize, @ContentIsFile, @Content, @ContentSource, 0, 0, @ContentHeaders);";

        #endregion

        #region InsertContainer

        private static string InsertContainer_Sql = @"
IF NOT EXISTS (SELECT 1 FROM [dbo].[MailStores] WHERE[InventoryId] = @InventoryId)
BEGIN
    INSERT INTO [dbo].[MailStores] ([InventoryId], [SourceId], [IsCached], [CachePath]) VALUES (@InventoryId, @SourceId, @IsCached, @CachePath);
    UPDATE[dbo].[InventoryItems] SET [MailstoreId]=CASE WHEN @IsMailStore=1 THEN @InventoryId ELSE [MailstoreId] END, [ContainerId]=@InventoryId WHERE[Id]=@InventoryId;
END;
";

        #endregion

        #region ForensicImage

        /// <summary>
        /// This updates file-system timestamps on a row that already exists. CreateCommand appends
        /// it after the insert or finalize statement for items whose originator is a forensic
        /// image.
        /// </summary>
        private const string _setForensicImageData_Sql = @"UPDATE [dbo].[InventoryItems] SET [FsCreated]=@FsCreated, [FsLastMod]=@FsLastMod, [FsLastAccessed]=@FsLastAccessed WHERE [Id]=@InventoryId;";

        #endregion

        #endregion

        #region Parameters

        private Dictionary<string, SqlParameter> _analysisQueueParams = new Dictionary<string, SqlParameter>
        {
            { "@AnalysisAction", new SqlParameter("@AnalysisAction", System.Data.SqlDbType.Int) },
            { "@CfgId", new SqlParameter("@CfgId", System.Data.SqlDbType.Int) },
            { "@AdditionalData", new SqlParameter("@AdditionalData", System.Data.SqlDbType.NVarChar, -1) }
        };

        /// <summary>
        /// PrepareCommands builds this dictionary and gives every text field a size of 100
        /// characters.
        /// </summary>
        private Dictionary<string, SqlParameter> _edocParams;

        private Dictionary<string, SqlParameter> _sharedParameters;

        private Dictionary<string, SqlParameter> _mailParams = new Dictionary<string, SqlParameter>()
        {
             { "@UnRead", new SqlParameter("@UnRead", System.Data.SqlDbType.Bit) },
            { "@UnSent", new SqlParameter("@UnSent", System.Data.SqlDbType.Bit) },
            { "@ReadReceipt", new SqlParameter("@ReadReceipt", System.Data.SqlDbType.Bit) },
            { "@DelivReceipt", new SqlParameter("@DelivReceipt", System.Data.SqlDbType.Bit) },
            { "@IsPrivate", new SqlParameter("@IsPrivate", System.Data.SqlDbType.Bit) },
            { "@IsInsert", new SqlParameter("@IsInsert", System.Data.SqlDbType.Bit) },
            { "@IsEmailDescendant", new SqlParameter("@IsEmailDescendant", System.Data.SqlDbType.Bit) },
            { "@Importance", new SqlParameter("@Importance", System.Data.SqlDbType.TinyInt) },
            { "@Sensitivity", new SqlParameter("@Sensitivity", System.Data.SqlDbType.TinyInt) },
            { "@FlagIcon", new SqlParameter("@FlagIcon", System.Data.SqlDbType.TinyInt) },
            { "@Label", new SqlParameter("@Label", System.Data.SqlDbType.BigInt) },
            { "@IconIndex", new SqlParameter("@IconIndex", System.Data.SqlDbType.BigInt) },
            { "@CodePage", new SqlParameter("@CodePage", System.Data.SqlDbType.BigInt) },
            { "@Subject", new SqlParameter("@Subject", System.Data.SqlDbType.NVarChar, 1024) },
            { "@From", new SqlParameter("@From", System.Data.SqlDbType.NVarChar, 1024) },
            { "@Domain", new SqlParameter("@Domain", System.Data.SqlDbType.VarChar, 150) },
            { "@To", new SqlParameter("@To", System.Data.SqlDbType.NVarChar, -1) },
            { "@Cc", new SqlParameter("@Cc", System.Data.SqlDbType.NVarChar, -1) },
            { "@Bcc", new SqlParameter("@Bcc", System.Data.SqlDbType.NVarChar, -1) },
            { "@Attach", new SqlParameter("@Attach", System.Data.SqlDbType.NVarChar, 4000) },
            { "@EmailClient", new SqlParameter("@EmailClient", System.Data.SqlDbType.NVarChar, 15) },
            { "@EntryId", new SqlParameter("@EntryId", System.Data.SqlDbType.NVarChar, 200) },
            { "@ConversationTopic", new SqlParameter("@ConversationTopic", System.Data.SqlDbType.NVarChar, 4000) },
            { "@ConversationIndex", new SqlParameter("@ConversationIndex", System.Data.SqlDbType.NVarChar, 4000) },
            { "@ConversationID", new SqlParameter("@ConversationID", System.Data.SqlDbType.NVarChar, 44) },
            { "@InReplyToID", new SqlParameter("@InReplyToID", System.Data.SqlDbType.NVarChar, 4000) },
            { "@IntMsgId", new SqlParameter("@IntMsgId", System.Data.SqlDbType.NVarChar, 4000) },
            { "@MsgClass", new SqlParameter("@MsgClass", System.Data.SqlDbType.NVarChar, 128) },
            { "@Headers", new SqlParameter("@Headers", System.Data.SqlDbType.NVarChar, -1) },
            { "@ContentHash", new SqlParameter("@ContentHash", System.Data.SqlDbType.VarChar, 50) },
            { "@Sent", new SqlParameter("@Sent", System.Data.SqlDbType.DateTime) },
            { "@Received", new SqlParameter("@Received", System.Data.SqlDbType.DateTime) },
            { "@LastVerbExecutionTime", new SqlParameter("@LastVerbExecutionTime", System.Data.SqlDbType.DateTime) },
            { "@FlagDueBy", new SqlParameter("@FlagDueBy", System.Data.SqlDbType.DateTime) },
            { "@Categories", new SqlParameter("@Categories", System.Data.SqlDbType.NVarChar, 4000) },
            { "@Keywords", new SqlParameter("@Keywords", System.Data.SqlDbType.NVarChar, 4000) },
            { "@SubjectPrefix", new SqlParameter("@SubjectPrefix", System.Data.SqlDbType.NVarChar, 20) },
            { "@LastVerbExecuted", new SqlParameter("@LastVerbExecuted", System.Data.SqlDbType.VarChar, 100) },
            { "@FlagStatus", new SqlParameter("@FlagStatus", System.Data.SqlDbType.VarChar, 15) },
        };

        private Dictionary<string, SqlParameter> _communicationParams = new Dictionary<string, SqlParameter>()
        {
            { "@EntryId", new SqlParameter("@EntryId", System.Data.SqlDbType.VarChar, 50) },
            { "@CommunicationType", new SqlParameter("@CommunicationType", System.Data.SqlDbType.TinyInt)},
            { "@Imei", new SqlParameter("@Imei", System.Data.SqlDbType.VarChar, 20)},
            { "@DailyThreadId", new SqlParameter("@DailyThreadId", System.Data.SqlDbType.VarChar, 32)},
            { "@MasterThreadId", new SqlParameter("@MasterThreadId", System.Data.SqlDbType.VarChar, 32)},
            { "@Application", new SqlParameter("@Application", System.Data.SqlDbType.NVarChar, 100)},
            { "@Subject", new SqlParameter("@Subject", System.Data.SqlDbType.NVarChar, 1000)},
            { "@From", new SqlParameter("@From", System.Data.SqlDbType.NVarChar, 450)},
            { "@ContactFrom", new SqlParameter("@ContactFrom", System.Data.SqlDbType.NVarChar, 450)},
            { "@To", new SqlParameter("@To", System.Data.SqlDbType.NVarChar, -1)},
            { "@ContactTo", new SqlParameter("@ContactTo", System.Data.SqlDbType.NVarChar, -1)},
            { "@DateSent", new SqlParameter("@DateSent", System.Data.SqlDbType.DateTime) },
            { "@CallDuration", new SqlParameter("@CallDuration", System.Data.SqlDbType.VarChar, 50) },
            { "@Status", new SqlParameter("@Status", System.Data.SqlDbType.NVarChar, 100)},
            { "@Deleted", new SqlParameter("@Deleted", System.Data.SqlDbType.Bit)}
        };

        private Dictionary<string, SqlParameter> _emailAppointmentParams = new Dictionary<string, SqlParameter>()
        {
            { "@IsAllDayEvent", new SqlParameter("@IsAllDayEvent", System.Data.SqlDbType.Bit)},
            { "@IsRecurring", new SqlParameter("@IsRecurring", System.Data.SqlDbType.Bit)},
            { "@Organizer", new SqlParameter("@Organizer", System.Data.SqlDbType.NVarChar, 255)},
            { "@Location", new SqlParameter("@Location", System.Data.SqlDbType.NVarChar, 255)},
            { "@Required", new SqlParameter("@Required", System.Data.SqlDbType.NVarChar, -1)},
            { "@Optional", new SqlParameter("@Optional", System.Data.SqlDbType.NVarChar, -1)},
            { "@AppointmentStart", new SqlParameter("@AppointmentStart", System.Data.SqlDbType.DateTime)},
            { "@AppointmentEnd", new SqlParameter("@AppointmentEnd", System.Data.SqlDbType.DateTime)},
            { "@RecurrenceType", new SqlParameter("@RecurrenceType", System.Data.SqlDbType.VarChar, 15)},
            { "@RecurrencePattern", new SqlParameter("@RecurrencePattern", System.Data.SqlDbType.NVarChar, 255){IsNullable = true}},
            { "@MeetingStatus", new SqlParameter("@MeetingStatus", System.Data.SqlDbType.VarChar, 35)},
            { "@Resources", new SqlParameter("@Resources", System.Data.SqlDbType.NVarChar, 4000)},
            { "@AppointmentType", new SqlParameter("@AppointmentType", System.Data.SqlDbType.VarChar, 20)}
        };

        private Dictionary<string, SqlParameter> _emailContactParams = new Dictionary<string, SqlParameter>()
        {
            { "@Birthday", new SqlParameter("@Birthday", System.Data.SqlDbType.DateTime)},
            { "@WeddingAnniversary", new SqlParameter("@WeddingAnniversary", System.Data.SqlDbType.DateTime)},
            { "@DisplayName", new SqlParameter("@DisplayName", System.Data.SqlDbType.NVarChar, 255)},
            { "@DisplayNamePrefix", new SqlParameter("@DisplayNamePrefix", System.Data.SqlDbType.NVarChar, 50)},
            { "@BusinessAddress", new SqlParameter("@BusinessAddress", System.Data.SqlDbType.NVarChar, 4000)},
            { "@BusinessPhone", new SqlParameter("@BusinessPhone", System.Data.SqlDbType.VarChar, 30)},
            { "@BusinessPhone2", new SqlParameter("@BusinessPhone2", System.Data.SqlDbType.VarChar, 30)},
            { "@BusinessHomePage", new SqlParameter("@BusinessHomePage", System.Data.SqlDbType.VarChar, 255)},
            { "@BusinessFax", new SqlParameter("@BusinessFax", System.Data.SqlDbType.VarChar, 30)},
            { "@Company", new SqlParameter("@Company", System.Data.SqlDbType.NVarChar, 255)},
            { "@CompanyMainPhone", new SqlParameter("@CompanyMainPhone", System.Data.SqlDbType.VarChar, 30)},
            { "@OfficeLocation", new SqlParameter("@OfficeLocation", System.Data.SqlDbType.NVarChar, 4000)},
            { "@HomeAddress", new SqlParameter("@HomeAddress", System.Data.SqlDbType.NVarChar, 4000)},
            { "@HomeFax", new SqlParameter("@HomeFax", System.Data.SqlDbType.VarChar, 30)},
            { "@HomePhone", new SqlParameter("@HomePhone", System.Data.SqlDbType.VarChar, 30)},
            { "@HomePhone2", new SqlParameter("@HomePhone2", System.Data.SqlDbType.VarChar, 30)},
            { "@CellularPhone", new SqlParameter("@CellularPhone", System.Data.SqlDbType.VarChar, 30)},
            { "@GovernmentId", new SqlParameter("@GovernmentId", System.Data.SqlDbType.NVarChar, 255)},
            { "@DepartmentName", new SqlParameter("@DepartmentName", System.Data.SqlDbType.NVarChar, 255)},
            { "@ManagerName", new SqlParameter("@ManagerName", System.Data.SqlDbType.NVarChar, 255)},
            { "@JobTitle", new SqlParameter("@JobTitle", System.Data.SqlDbType.NVarChar, 255)},
            { "@OtherAddress", new SqlParameter("@OtherAddress", System.Data.SqlDbType.NVarChar, 4000)},
            { "@AssistantName", new SqlParameter("@AssistantName", System.Data.SqlDbType.NVarChar, 255)},
            { "@AssistantPhone", new SqlParameter("@AssistantPhone", System.Data.SqlDbType.VarChar, 30)},
            { "@PersonalHomePage", new SqlParameter("@PersonalHomePage", System.Data.SqlDbType.VarChar, 255)},
            { "@InstantMessengerAddress", new SqlParameter("@InstantMessengerAddress", System.Data.SqlDbType.VarChar, 255)},
            { "@Spouse", new SqlParameter("@Spouse", System.Data.SqlDbType.NVarChar, 255)},
            { "@CustomerId", new SqlParameter("@CustomerId", System.Data.SqlDbType.NVarChar, 255)},
            { "@ContactEmail", new SqlParameter("@ContactEmail", System.Data.SqlDbType.VarChar, 255)},
            { "@ContactEmailDisplayAs", new SqlParameter("@ContactEmailDisplayAs", System.Data.SqlDbType.NVarChar, 255)},
            { "@ContactEmail2", new SqlParameter("@ContactEmail2", System.Data.SqlDbType.VarChar, 255)},
            { "@ContactEmail2DisplayAs", new SqlParameter("@ContactEmail2DisplayAs", System.Data.SqlDbType.NVarChar, 255)},
            { "@ContactEmail3", new SqlParameter("@ContactEmail3", System.Data.SqlDbType.VarChar, 255)},
            { "@ContactEmail3DisplayAs", new SqlParameter("@ContactEmail3DisplayAs", System.Data.SqlDbType.NVarChar, 255)}
        };

        private Dictionary<string, SqlParameter> _emailJournalParams = new Dictionary<string, SqlParameter>()
        {
            { "@StartTime", new SqlParameter("@StartTime", System.Data.SqlDbType.DateTime) },
            { "@EndTime", new SqlParameter("@EndTime", System.Data.SqlDbType.DateTime) },
            { "@JournalType", new SqlParameter("@JournalType", System.Data.SqlDbType.VarChar, 100) },
            { "@JournalTypeDescription", new SqlParameter("@JournalTypeDescription", System.Data.SqlDbType.VarChar, 255) }
        };

        private Dictionary<string, SqlParameter> _emailTaskParams = new Dictionary<string, SqlParameter>()
        {
            { "@IsTeamTask", new SqlParameter("@IsTeamTask", System.Data.SqlDbType.Bit)},
            { "@IsTaskCompleted", new SqlParameter("@IsTaskCompleted", System.Data.SqlDbType.Bit) },
            { "@PercentComplete", new SqlParameter("@PercentComplete", System.Data.SqlDbType.Float) },
            { "@ActualWork", new SqlParameter("@ActualWork", System.Data.SqlDbType.BigInt) },
            { "@TotalWork", new SqlParameter("@TotalWork", System.Data.SqlDbType.BigInt) },
            { "@DueDate", new SqlParameter("@DueDate", System.Data.SqlDbType.DateTime) },
            { "@StartDate", new SqlParameter("@StartDate", System.Data.SqlDbType.DateTime) },
            { "@CompletedDate", new SqlParameter("@CompletedDate", System.Data.SqlDbType.DateTime) },
            { "@CommonStartTime", new SqlParameter("@CommonStartTime", System.Data.SqlDbType.DateTime) },
            { "@CommonEndTime", new SqlParameter("@CommonEndTime", System.Data.SqlDbType.DateTime) },
            { "@Delegator", new SqlParameter("@Delegator", System.Data.SqlDbType.NVarChar, 255) },
            { "@DelegationState", new SqlParameter("@DelegationState", System.Data.SqlDbType.VarChar, 10) },
            { "@Owner", new SqlParameter("@Owner", System.Data.SqlDbType.NVarChar, 255)},
            { "@Ownership", new SqlParameter("@Ownership", System.Data.SqlDbType.VarChar, 10)},
            { "@Status", new SqlParameter("@Status", System.Data.SqlDbType.VarChar, 20)},
            { "@Companies", new SqlParameter("@Companies", System.Data.SqlDbType.NVarChar, 4000)},
            { "@Priority", new SqlParameter("@Priority", System.Data.SqlDbType.VarChar, 10)},
            { "@TaskType", new SqlParameter("@TaskType", System.Data.SqlDbType.VarChar, 100)}
        };

        private Dictionary<string, SqlParameter> _notesAccountParams = new Dictionary<string, SqlParameter> {
            { "@Author", new SqlParameter("@Author", System.Data.SqlDbType.NVarChar, 4000) },
            { "@Name", new SqlParameter("@Name", System.Data.SqlDbType.NVarChar, 4000) },
            { "@Server", new SqlParameter("@Server", System.Data.SqlDbType.NVarChar, 255) },
            { "@LoginName", new SqlParameter("@LoginName", System.Data.SqlDbType.NVarChar, 255) },
            { "@Protocol", new SqlParameter("@Protocol", System.Data.SqlDbType.VarChar, 100) }
        };

        private Dictionary<string, SqlParameter> _notesGroupParams = new Dictionary<string, SqlParameter> {
            { "@ListName", new SqlParameter("@ListName", System.Data.SqlDbType.NVarChar, 255) },
            { "@GroupType", new SqlParameter("@GroupType", System.Data.SqlDbType.NVarChar, 255) },
            { "@ListDescription", new SqlParameter("@ListDescription", System.Data.SqlDbType.NVarChar, 4000) },
            { "@ListOwner", new SqlParameter("@ListOwner", System.Data.SqlDbType.NVarChar, 255) }
        };

        private Dictionary<string, SqlParameter> _notesRuleParams = new Dictionary<string, SqlParameter> {
            { "@IsEnabled", new SqlParameter("@IsEnabled", System.Data.SqlDbType.VarChar, 10) },
            { "@Conditions", new SqlParameter("@Conditions", System.Data.SqlDbType.NVarChar, 4000) },
            { "@Actions", new SqlParameter("@Actions", System.Data.SqlDbType.NVarChar, 4000) },
            { "@Exceptions", new SqlParameter("@Exceptions", System.Data.SqlDbType.NVarChar, 4000) }
        };

        private Dictionary<string, SqlParameter> _contentParams = new Dictionary<string, SqlParameter>()
        {
            {"@Content", new SqlParameter("@Content", System.Data.SqlDbType.NVarChar, -1)},
            {"@ContentIsFile", new SqlParameter("@ContentIsFile", System.Data.SqlDbType.Bit)},
            {"@ContentSource", new SqlParameter("@ContentSource", System.Data.SqlDbType.Int)},
            {"@ContentSize", new SqlParameter("@ContentSize", System.Data.SqlDbType.BigInt)},
            {"@ContentHeaders", new SqlParameter("@ContentHeaders", System.Data.SqlDbType.NVarChar, -1)}
        };

        private Dictionary<string, SqlParameter> _listingParams;

        private Dictionary<string, SqlParameter> _containerParams = new Dictionary<string, SqlParameter> {
            {"@IsCached", new SqlParameter("@IsCached", System.Data.SqlDbType.Bit)},
            {"@CachePath", new SqlParameter("@CachePath", System.Data.SqlDbType.NVarChar, 255)},
            {"@IsMailStore", new SqlParameter("@IsMailStore", System.Data.SqlDbType.Bit)}
        };

        /// <summary>
        /// These bind SMALLDATETIME, so values converted by ToSqlDateTime are stored at minute
        /// precision.
        /// </summary>
        private Dictionary<string, SqlParameter> _forensicImageParams = new Dictionary<string, SqlParameter> {
            {"@FsCreated", new SqlParameter("@FsCreated", System.Data.SqlDbType.SmallDateTime)},
            {"@FsLastMod", new SqlParameter("@FsLastMod", System.Data.SqlDbType.SmallDateTime)},
            {"@FsLastAccessed", new SqlParameter("@FsLastAccessed", System.Data.SqlDbType.SmallDateTime)}
        };

        #endregion

        /// <summary>
        /// This holds file type numbers as strings, so IsOcrable looks up FileType.ToString(). It
        /// is loaded once from case properties in the constructor.
        /// </summary>
        private HashSet<string> _ocrFileTypes;
        /// <summary>
        /// LogExceptions records this id on exception rows. WriteExpandedDocuments takes its own
        /// agentInstanceId argument for generating UUIDs.
        /// </summary>
        private int _agentInstanceId;
        private ProcessType _processType;
        private AnalyzerAttachManager _attachMgr;
        /// <summary>
        /// This is read once from case properties. When it is false, top-level emails and
        /// communications get no hashes here and are queued for a hashing process instead.
        /// </summary>
        private readonly bool _analysisPerformsAllHashing;
        private TimeSpan _totalWriteTime = TimeSpan.Zero;
        /// <summary>
        /// These two sets remember what this writer has already registered with the filter model.
        /// HashSet.Add returns false for a repeat, so each file type and sender domain is
        /// registered at most once per writer instance.
        /// </summary>
        private HashSet<int> FileTypesFiltered = new HashSet<int>();
        private HashSet<string> DomainsFiltered = new HashSet<string>();
        #endregion

        /// <summary>
        /// Will Notify if a deadlock SQL Exception is encountered during a write attempt, allowing us to log everything necessary
        /// </summary>
        public Action<int> DeadlockEncountered { get; set; }

        /// <summary>
        /// Will Notify if an item is queued to analyzer that is a different bitness of the OS out agent is running on.
        /// </summary>
        public Action DifferentBitnessDataQueued { get; set; }

        /// <summary>
        /// Only Reset sets this property. It supplies the root Id, SourceId, DirectoryId and
        /// CustodianId used by the writes, and the path from which LogExceptions derives the source
        /// directory.
        /// </summary>
        public InventoryItem Rootdocument { get; private set; }

        /// <summary>
        /// UpdateTopLevelDocument and WriteExpandedDocuments update this property. A depth-0 root
        /// reports its FileTitle with a CurrentDocumentUri of N/A.
        /// </summary>
        public string CurrentDocumentName { get; private set; }

        public string CurrentDocumentUri { get; private set; }

        /// <summary>
        /// This counter is incremented after each successful root update, child insert, parent-info
        /// update and family-update batch. Failed child inserts, container inserts, dequeues,
        /// rollbacks and chunk queue writes are not counted.
        /// </summary>
        public int NumWrites { get; set; }

        /// <summary>
        /// Stopwatch time from UpdateTopLevelDocument, WriteExpandedDocuments and
        /// WriteContainerChunkAnalyzerQueueItems is added here. The setter lets callers reset or
        /// adjust the total.
        /// </summary>
        public TimeSpan TotalWriteTime
        {
            get { return _totalWriteTime; }
            set
            {
                _totalWriteTime = value;
            }
        }

        public int ProcessingSessionId { get; set; }

        /// <summary>
        /// This exposes the manager created by Reset, and is null until the first Reset call.
        /// </summary>
        internal AnalyzerAttachManager AttachManager => _attachMgr;


        /// <summary>
        /// This is the write time in milliseconds per counted write, and 0 before any write, which
        /// avoids dividing by zero. Example: 450 ms of TotalWriteTime over NumWrites of 3 gives
        /// 150.0. Time and count are gathered by different sets of calls, so the result is an
        /// aggregate ratio rather than a per-statement time.
        /// </summary>
        public double AverageWriteTime
        {
            get
            {
                if (NumWrites == 0)
                    return 0.0;
                else
                    return TotalWriteTime.TotalMilliseconds / NumWrites;
            }
        }

        #region Constructor

        /// <summary>
        /// The constructor copies the case's hashing and OCR settings, then installs a retry policy
        /// that retries only SQL deadlocks.
        /// </summary>
        public AnalyzerWriter(IEdaCase edaCase, int agentInstanceId, ProcessType processType) : base(edaCase)
        {
            _agentInstanceId = agentInstanceId;
            _processType = processType;

            _analysisPerformsAllHashing = edaCase.Properties.AnalysisPerformsAllHashing;

            // This must run before anything reads _edocParams, _sharedParameters, _listingParams
            // or the two generated SQL templates.
            PrepareCommands();

            _ocrFileTypes = new HashSet<string>(edaCase.Properties.AnalysisOcrFileTypes);

            // The evaluator asks for a retry only when the exception is a SQL deadlock and
            // attempts has not passed MaxRetries. Each accepted retry first runs
            // OnDeadlockEncountered with the attempt number. Any other exception, or a deadlock
            // past the limit, returns false. Example: with MaxRetries of 3, a deadlock on attempt
            // 4 is not retried.
            RetryEvaluator = (attempts, ex) =>
            {
                if (attempts <= MaxRetries && ex.IsSqlDeadLockException())
                {
                    OnDeadlockEncountered(attempts);
                    return true;
                }

                return false;
            };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reset must be called for each new root before any write, because CreateCommand,
        /// PopulateSharedParameters, PopulateAttachmentParameters and
        /// WriteContainerChunkAnalyzerQueueItems read Rootdocument and _attachMgr.Current. The
        /// fresh manager is built from the case's MinDateFilter and CacheArchiveFiles settings,
        /// which drops all node state from the previous root.
        /// </summary>
        public void Reset(InventoryItem rootDocument)
        {
            Rootdocument = rootDocument;
            _attachMgr = new AnalyzerAttachManager(EdaCase.Properties.MinDateFilter, EdaCase.Properties.CacheArchiveFiles);
        }

        /// <summary>
        /// Prepares a container for resumed analysis. It finds the child with the highest
        /// EmbedOffset under targetItem, deletes it and returns its offset as the resume point. For
        /// a chunked queue entry, the search is limited to that chunk's offset range. When no child
        /// exists, a whole container is rolled back through ExceptionManager and itemRolledBack is
        /// set, while a chunk is left unchanged and the chunk's first offset is returned.
        /// </summary>
        public int RollbackContainer(InventoryItem targetItem, AnalyzerQueueItem queueItem, out bool itemRolledBack)
        {
            itemRolledBack = false;
            string whereClause = string.Empty;

            bool isMetaContainer = false;
            int minOffset = 0, maxOffset = 0;

            // A non-blank AdditionalData marks one chunk of a container split across queue
            // entries. Each container category serializes its chunk description differently, and
            // the branches below decode it into an inclusive offset range.
            if (queueItem is not null && !string.IsNullOrWhiteSpace(queueItem.AdditionalData))
            {
                isMetaContainer = true;
                var fileCat = (FileCategory)targetItem.FileCat;

                if (fileCat.IsOutlookStore())
                {
                    // Example: Offset 100 and Count 50 give minOffset 101 and maxOffset 150. Child
                    // EmbedOffsets are thus matched as one-based positions after the chunk's
                    // Offset.
                    var chunkInfo = ChunkInfo.GetDeserializedChunkInfo(queueItem.AdditionalData);
                    minOffset = chunkInfo.Offset + 1;
                    maxOffset = minOffset + chunkInfo.Count - 1;
                }
                else if (fileCat.IsMimeMailStore())
                {
                    // The bounds are the MessageIndex values of the first and last array entries,
                    // used without the +1 shift applied in the other two branches.
                    var infoGroup = MimeStoreInfo.GetDeserializedMimeStoreInfoList(queueItem.AdditionalData);
                    minOffset = infoGroup[0].MessageIndex;
                    maxOffset = infoGroup[infoGroup.Length - 1].MessageIndex;
                }
                else if (fileCat.IsUfdr())
                {
                    // This uses the same arithmetic as the chunk branch, with UfdrItemStart and
                    // ItemCount cast to int. UfdrItemStart 0 with ItemCount 200 gives offsets 1 to
                    // 200.
                    var ufdrInfo = JsonConvert.DeserializeObject<CellebriteChunkFile>(queueItem.AdditionalData);
                    minOffset = (int)ufdrInfo.Chunk.UfdrItemStart + 1;
                    maxOffset = minOffset + (int)ufdrInfo.Chunk.ItemCount - 1;
                }

                // Both bounds are ints, so only digits are interpolated into the SQL text. For a
                // category that matches none of the branches, the range stays 0 to 0.
                whereClause = $" AND [EmbedOffset] >= {minOffset} AND [EmbedOffset] <= {maxOffset} ";
            }

            // The subquery finds the highest EmbedOffset among children whose Pid is the target,
            // within the range, and the outer query reads that child's row. With no such child the
            // variables stay NULL, and ISNULL yields -1 for the id and @MinOffset for the offset.
            // Example: chunk range 101 to 150 with no children written yet returns -1 and 101.
            string getLastItemSql = $@"
DECLARE @ResumeId INT
DECLARE @ResumeOffset INT
DECLARE @Analyzed BIT
DECLARE @AnalysisFailed BIT
SELECT @ResumeId=ii.[Id], @ResumeOffset=ii.[EmbedOffset], @Analyzed=ii.[Analyzed], @AnalysisFailed=ii.[AnalysisFailed]
FROM [dbo].[InventoryItems] ii WITH(NOLOCK) 
WHERE ii.[Pid] = @InventoryId 
  AND ii.[EmbedOffset] = (SELECT MAX([EmbedOffset]) FROM [dbo].[InventoryItems] WITH(NOLOCK) WHERE [Pid]=@InventoryId {whereClause} GROUP BY [Pid]);
SELECT ISNULL(@ResumeId,-1), ISNULL(@ResumeOffset,@MinOffset), ISNULL(@Analyzed,0), ISNULL(@AnalysisFailed,0)
";
            int resumeId, resumeOffset;
            using (var connect = new SqlConnection(ConnectionString))
            {
                connect.Open();
                using (var command = new SqlCommand(getLastItemSql, connect))
                {
                    command.CommandTimeout = LongCommandTimeout;
                    command.Parameters.AddWithValue("@InventoryId", targetItem.Id);
                    command.Parameters.AddWithValue("@MinOffset", minOffset);
                    using (var resultReader = command.ExecuteReader())
                    {
                        if (!resultReader.HasRows || !resultReader.Read())
                            return 0; // Assume we want to re-do the container first

                        resumeId = resultReader.GetInt32(0);
                        resumeOffset = resultReader.GetInt32(1);
                        var analyzed = resultReader.GetBoolean(2);
                        var analysisFailed = resultReader.GetBoolean(3);
                    }
                }
            }

            var deleteManager = new DeleteManager(EdaCase);
            var exceptionManager = new ExceptionManager(EdaCase);
            // An id of -1 means no child was found. A whole container is rolled back and flagged
            // through itemRolledBack, while a chunk keeps its state. In both cases resumeOffset is
            // the minimum offset, which is 0 for a whole container.
            if (resumeId == -1)
            {
                if (!isMetaContainer)
                {
                    exceptionManager.RollbackItem(targetItem, ProcessingSessionId);
                    itemRolledBack = true;
                }
            }
            else
            {
                // Otherwise only the last child found is deleted, and analysis resumes at its
                // offset, so that child is written again.
                deleteManager.DeleteDocuments(new[] { resumeId }, false, false, true, ProcessingSessionId);
            }

            return resumeOffset;
        }

        /// <summary>
        /// Writes the identification result to a row that already exists: FileCat, FileType,
        /// FileTypeDesc and IdentStatus 1. WriteExpandedDocuments calls this for reanalyzed
        /// documents instead of inserting, after AnalyzerAttachManager.UpdateNode supplies the
        /// row's id. The command runs through the inherited ExecuteNonQuery on its own connection.
        /// </summary>
        public void UpdateParentInfoForMultiProcessing(int inventoryId, DpsDocument doc)
        {
            string updateSql = @"UPDATE [dbo].[InventoryItems]
            SET [FileCat]=@FileCat, [FileType]=@FileType, [FileTypeDesc]=@FileTypeDesc, IdentStatus=1
            WHERE [Id]=@InventoryId;";

            using var cmd = new SqlCommand(updateSql);
            cmd.Parameters.AddWithValue("@InventoryId", inventoryId);
            cmd.Parameters.AddWithValue("@FileCat", doc.FileCat);
            cmd.Parameters.AddWithValue("@FileType", doc.FileType);
            cmd.Parameters.AddWithValue("@FileTypeDesc", doc.FileTypeDesc);

            this.ExecuteNonQuery(cmd);
            NumWrites++;
        }

        /// <summary>
        /// Counts rows with the given InventoryPid whose lvl is above 0, reading with NOLOCK and
        /// without retry. A DBNull result is reported as 0.
        /// </summary>
        public int GetTotalAttachedToInventoryPid(int inventoryPid)
        {
            using var cmd = new SqlCommand(@"
            SELECT COUNT(*) FROM [dbo].[InventoryItems] WITH (NOLOCK) 
                WHERE [InventoryPid]=@Id AND [lvl]>0");

            cmd.Parameters.AddWithValue("@Id", inventoryPid);

            var result = ExecuteScalar(cmd, isRetryable: false);
            if (result is DBNull)
                return 0;
            else
                return Convert.ToInt32(result);
        }

        /// <summary>
        /// Finalizes the root row with the batch CreateCommand builds in update mode, which is
        /// FinalizeRoot_Sql plus metadata, content, queue and counter statements. It then registers
        /// filters, distribution-list members and exceptions, and finally queues any container
        /// chunks. Pending parent and family updates are flushed before the root batch runs. The
        /// whole duration, chunk queuing included, is added to TotalWriteTime.
        /// </summary>
        public void UpdateTopLevelDocument(DpsDocument doc, int analyzerQueueId)
        {
            if (doc.Depth == 0)
            {
                CurrentDocumentName = doc.FileTitle;
                CurrentDocumentUri = "N/A";
            }
            else
            {
                CurrentDocumentName = doc.CompositeName;
                CurrentDocumentUri = doc.CompositeUri;
            }

            Log.Debug("... UpdateTopLevelDocument - Id:{0}\tFile:{1}", Rootdocument.Id, Rootdocument.GetFullPath(EdaCase));

            var stopwatch = Stopwatch.StartNew();

            // The attach manager is cleared before CheckForFamilyUpdate, so the flush writes
            // whatever ParentOrFamilyNodesToUpdate holds after Clear(1).
            _attachMgr?.Clear(1);
            CheckForFamilyUpdate();

            using (var cmd = CreateCommand(doc, false))
            {
                try
                {
                    // The root already has an id, so @InventoryId is switched to an input here,
                    // whereas child inserts make it an output. @AnalyzerQueueId replaces the -1
                    // default written by PopulateSharedParameters.
                    cmd.Parameters["@InventoryId"].Value = Rootdocument.Id;
                    cmd.Parameters["@InventoryId"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters["@AnalyzerQueueId"].Value = analyzerQueueId;

                    ExecuteNonQuery(cmd);
                    // UpdateFilterDefinitions reads the domain out of _mailParams, so it must run
                    // after CreateCommand filled them for this document and before another
                    // document overwrites them.
                    UpdateFilterDefinitions(doc);
                    if (IsDistributionList(doc))
                    {
                        AddDistributionListMembers((DpsEmail)doc, Rootdocument.Id);
                    }

                    NumWrites++;

                    LogExceptions(doc, Rootdocument.Id);
                }
                catch (Exception ex)
                {
                    // The log entry lists the full batch text and every parameter value, with
                    // password parameters masked, and the exception is rethrown.
                    LogSqlException(cmd, "Error updating top-level document in Database!", ex);
                    throw;
                }
                finally
                {
                    // Check if this was a reanalyzed item with different bitness than agent
                    // If so, we need to halt processing and begin storing reanalysis data for
                    // analysis in the opposite bitness
                    if (cmd.Parameters.Cast<SqlParameter>().ToList().FirstOrDefault(x => x.ParameterName == "@AnalysisAction") is SqlParameter analysisParam && (int)analysisParam.Value != (int)_processType)
                    {
                        DifferentBitnessDataQueued();
                    }

                    // Clearing detaches the reused SqlParameter objects from this command. A
                    // SqlParameter can belong to only one SqlParameterCollection, so the next
                    // CreateCommand would fail when adding them otherwise. The call sits in
                    // finally so a failed write does not leave them attached.
                    cmd.Parameters.Clear();
                }
            }

            // Chunk queue rows are written only after the root row is final, and they point at
            // AttachManager.Current.Id as the container.
            WriteContainerChunkAnalyzerQueueItems(doc);

            TotalWriteTime += stopwatch.Elapsed;
        }

        /// <summary>
        /// Records the root as a container in MailStores through InsertContainer_Sql, outside any
        /// document batch. A non-blank cachePath marks it cached. The path is stored lower-cased
        /// with the case home directory prefix, as formed by AddBackslash, removed, so it is
        /// relative to the case home. The command is not retried, and failures are logged and
        /// rethrown.
        /// </summary>
        public void InsertTopLevelContainer(string cachePath, bool isMailstore)
        {
            bool isCached = false;
            string relativeCachePath = cachePath;

            if (!string.IsNullOrWhiteSpace(cachePath))
            {
                isCached = true;
                relativeCachePath = cachePath.ToLower().Replace(EdaCase.HomeDir.ToLower().AddBackslash(), string.Empty);
            }

            using (var cmd = new SqlCommand(InsertContainer_Sql))
            {
                cmd.Parameters.AddWithValue("@InventoryId", Rootdocument.Id);
                cmd.Parameters.AddWithValue("@SourceId", Rootdocument.SourceId);
                cmd.Parameters.AddWithValue("@IsCached", isCached);
                cmd.Parameters.AddWithValue("@CachePath", relativeCachePath);
                cmd.Parameters.AddWithValue("@IsMailStore", isMailstore);

                try
                {
                    ExecuteNonQuery(cmd, isRetryable: false);
                }
                catch (Exception ex)
                {
                    LogSqlException(cmd, "Error adding top-level container data to Database!", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Finishes one queue entry. It clears the attach manager, flushes pending family updates,
        /// then deletes the AnalyzerQueueItems row and marks the inventory item analyzed in one
        /// batch on a dedicated connection. Analyzed stays unchanged while other queue rows still
        /// reference the item, and errors are logged and rethrown.
        /// </summary>
        public void DequeueAndUpdateAsAnalyzed(int analyzerQueueId, int inventoryId)
        {
            _attachMgr?.Clear(0);
            CheckForFamilyUpdate();

            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                using (var cmd = new SqlCommand())
                {
                    // The delete must come before the NOT EXISTS check in the batch. In the
                    // reverse order, the row being removed would still block the Analyzed update.
                    var tempSqlBuilder = new StringBuilder(_deleteAnalyzerQueueItemSql);
                    tempSqlBuilder.AppendLine(_setItemAsAnalyzedSql);

                    cmd.CommandText = tempSqlBuilder.ToString();
                    cmd.Parameters.AddWithValue("@AnalyzerQueueId", analyzerQueueId);
                    cmd.Parameters.AddWithValue("@InventoryId", inventoryId);

                    try
                    {
                        ExecuteNonQuery(cmd, connection);
                    }
                    catch (Exception ex)
                    {
                        LogSqlException(cmd, $"Error deleting AnalyzerQueue entry", ex);
                        throw;
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Queues one AnalyzerQueueItems row per chunk of a split container. Every row points at
        /// the container row held by AttachManager.Current and uses the Default action, CfgId 0 and
        /// the chunk's AdditionalData. Each insert runs separately on one shared connection, and
        /// any failure is logged and rethrown. A document without chunks returns before opening a
        /// connection.
        /// </summary>
        private void WriteContainerChunkAnalyzerQueueItems(DpsDocument parentDoc)
        {
            if (parentDoc.Chunks.IsNullOrEmpty())
                return;

            var stopwatch = Stopwatch.StartNew();

            using (var connect = new SqlConnection(ConnectionString))
            {
                connect.Open();

                // Reset the analyzed count, if this is a container
                if (parentDoc.Depth > 0)
                {
                    // Only nested containers, with Depth above 0, have Analyzed cleared here. The
                    // root's flag is not touched by this method.
                    using (var cmd = new SqlCommand(_setItemAsNotAnalyzedSql))
                    {
                        cmd.Parameters.AddWithValue("@InventoryId", AttachManager.Current.Id);

                        try
                        {
                            ExecuteNonQuery(cmd, connect);
                        }
                        catch (Exception ex)
                        {
                            LogSqlException(cmd, "Error resetting Analyzed column for InventoryItem record!", ex);
                            throw;
                        }
                    }
                }

                // Example: a container with three chunks yields three rows with the same
                // InventoryId and different AdditionalData. RollbackContainer later turns each
                // into an offset range.
                foreach (DpsDocument chunk in parentDoc.Chunks)
                {
                    using (var cmd = new SqlCommand(_queueForAnalysis_Sql))
                    {
                        cmd.Parameters.AddWithValue("@InventoryId", AttachManager.Current.Id);
                        cmd.Parameters.AddWithValue("@SourceId", Rootdocument.SourceId);
                        cmd.Parameters.AddWithValue("@AnalysisAction", (int)AnalysisActionType.Default);
                        cmd.Parameters.AddWithValue("@CfgId", 0);
                        cmd.Parameters.AddWithValue("@AdditionalData", chunk.AdditionalData);
                        cmd.Parameters.AddWithValue("@ProcSessId", ProcessingSessionId);

                        try
                        {
                            ExecuteNonQuery(cmd, connect);
                        }
                        catch (Exception ex)
                        {
                            LogSqlException(cmd, "Error writing container multi-agent processing data to Database!", ex);
                            throw;
                        }
                    }
                }

                // Notify if containers have been queued to analyzer that are a different bitness from agent running
                // If so, we need to halt processing and begin storing reanalysis data for analysis in the opposite bitness
                if (_processType == ProcessType._32Bit)
                {
                    // This is raised once per call for a 32-bit writer, after all chunk rows are
                    // written, whatever action each chunk row carries.
                    DifferentBitnessDataQueued();
                }

                TotalWriteTime += stopwatch.Elapsed;
            }
        }

        /// <summary>
        /// Writes the documents expanded from rootItem in the given order, inserting new ones and
        /// updating reanalyzed ones in place. Before each insert, the attach manager is positioned
        /// for the document, a missing Uuid is generated from the agent, source, parent id and
        /// offset, and cached resources are copied. A failed insert is recorded on
        /// rootItem.Exceptions and logged, and the loop moves on, so one bad child does not stop
        /// its siblings.
        /// </summary>
        public void WriteExpandedDocuments(int agentInstanceId, int sourceId, IEnumerable<DpsDocument> expandedDocs, DpsDocument rootItem, AnalyzerFileCacheController _containerCache)
        {
            // The sequence is materialized once so the count in the log and the loop see the same
            // documents.
            List<DpsDocument> docs = expandedDocs.ToList();
            Log.Debug("... WriteExpandedDocuments - Root:{0}\tNumItems:{1}", rootItem.CompositeName, docs.Count);

            var stopwatch = Stopwatch.StartNew();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                foreach (DpsDocument doc in docs)
                {
                    // Reanalyzed documents already have rows. UpdateNode returns the existing id,
                    // and only the identification columns are rewritten, on a separate connection
                    // through UpdateParentInfoForMultiProcessing.
                    if (doc.IsReanalyzedDoc)
                    {
                        int inventoryId = _attachMgr.UpdateNode(doc);
                        UpdateParentInfoForMultiProcessing(inventoryId, doc);
                    }
                    else
                    {
                        CurrentDocumentName = doc.CompositeName;
                        CurrentDocumentUri = doc.CompositeUri;

                        // InitializeForInsert must run before CreateCommand and the Uuid
                        // generation, because the Pid, FamilyPid, ContainerId and MailstoreId
                        // written for the child come from _attachMgr.Current.
                        _attachMgr.InitializeForInsert(doc);

                        if (string.IsNullOrWhiteSpace(doc.Uuid))
                            doc.Uuid = UuidGen.CreateUuid(agentInstanceId, sourceId, AttachManager.Current.Pid, doc.EmbedOffset);

                        _containerCache.CopyResourcesIfRequired(doc);

                        try
                        {
                            // The shared connection is reopened before each insert if its state is
                            // not Open.
                            if (connection.State != System.Data.ConnectionState.Open)
                                connection.Open();
                            InsertAttachment(doc, connection);
                        }
                        catch (Exception ex)
                        {
                            rootItem.Exceptions.Add(new AnalyzerWriterException($"Error occured writing expanded document. Doc: {doc.FullPath}", ex));
                            VELMELIA.Logging.Log.Error(
                                $"Error occured writing expanded document.\n" +
                                $"Doc: {doc.FullPath} | CompositeUri: {doc.CompositeUri}" +
                                $"| Offset: {doc.EmbedOffset}\n" +
                                $"Parent: {doc.Parent?.FileTitle} | {doc.Parent?.CompositeUri}" +
                                $"{ex}"
                                );

                            // Skipping the rest of the iteration also skips NumWrites and
                            // CheckForFamilyUpdate for the failed document.
                            continue;
                        }

                        NumWrites++;

                        Log.Debug(() => $"... Attachment written to database - Id:{_attachMgr.Current.Id}\tOffset:{doc.EmbedOffset}\tPid:{_attachMgr.Current.Pid}\tContainer:{_attachMgr.Current.ContainerId}\tFile:{doc.CompositeName}");
                        // Flushing after each insert writes parent HasChildren and archive
                        // decryption changes as soon as the attach manager reports them.
                        CheckForFamilyUpdate();
                    }
                }
            }

            TotalWriteTime += stopwatch.Elapsed;
        }

        /// <summary>
        /// Turns the attach manager's pending parent or family node changes into one batch of
        /// UPDATE statements, one per node. The pending list is cleared only after the batch
        /// succeeds, so a failed flush is attempted again by the next call. Node ids are ints
        /// interpolated into the text, and passwords travel as numbered parameters.
        /// </summary>
        private void CheckForFamilyUpdate()
        {
            if (_attachMgr == null || _attachMgr.ParentOrFamilyNodesToUpdate.IsNullOrEmpty())
                return;

            var updateSqlBuilder = new StringBuilder();
            var passwordParams = new List<SqlParameter>();
            foreach (AnalyzerAttachManager.AttachNode updatedNode in _attachMgr.ParentOrFamilyNodesToUpdate)
            {
                updateSqlBuilder.Append($"UPDATE [dbo].[InventoryItems] SET [HasChildren]=");
                updateSqlBuilder.Append(updatedNode.HasChildren ? "1" : "0");

                // Example for two nodes where the second is a decrypted archive: "SET
                // [HasChildren]=1 WHERE [ID]=17;" followed by "SET [HasChildren]=1, [Encrypted]=0,
                // [Decrypted]=1, [Password]=@Password0 WHERE [ID]=18;". The counter advances only
                // for password-bearing nodes, which keeps names unique within the batch, and
                // LogSqlException masks them by their @Password prefix. A null password is stored
                // as an empty string.
                if (updatedNode.ContainerType == AnalyzerAttachManager.ContainerTypes.Archive && updatedNode.Decrypted)
                {
                    string passwordParam = $"@Password{passwordParams.Count}";
                    updateSqlBuilder.Append(", [Encrypted]=0");
                    updateSqlBuilder.Append($", [Decrypted]=1");
                    updateSqlBuilder.Append($", [Password]={passwordParam}");
                    passwordParams.Add(new SqlParameter(passwordParam, (object)updatedNode.Password ?? string.Empty));
                }

                updateSqlBuilder.Append($" WHERE [ID]=");
                updateSqlBuilder.Append($"{updatedNode.Id}");

                updateSqlBuilder.AppendLine(";");
            }

            using (var cmd = new SqlCommand(updateSqlBuilder.ToString()))
            {
                // A single batch can hold one statement per pending node, so it runs with the long
                // command timeout.
                cmd.CommandTimeout = LongCommandTimeout;
                cmd.Parameters.AddRange(passwordParams.ToArray());
                ExecuteNonQuery(cmd);
                NumWrites++;
            }
            _attachMgr.ParentOrFamilyNodesToUpdate.Clear();
        }

        private void InsertAttachment(DpsDocument doc, SqlConnection c)
        {
            using (SqlCommand cmd = CreateCommand(doc))
            {
                try
                {
                    // Output direction lets the batch's SET @InventoryId = SCOPE_IDENTITY() flow
                    // back to the client. Statements later in the same batch read the new value as
                    // well.
                    cmd.Parameters["@InventoryId"].Direction = System.Data.ParameterDirection.Output;

                    try
                    {
                        ExecuteNonQuery(cmd, c);
                    }
                    catch (Exception ex)
                    {
                        LogSqlException(cmd, "Error writing child document data to Database!", ex);
                        throw;
                    }

                    // The value is only available after execution. FinalizeInsert receives it
                    // before anything else in this method reads the attach manager.
                    int inventoryId = (int)cmd.Parameters["@InventoryId"].Value;

                    _attachMgr.FinalizeInsert(inventoryId, doc);

                    EdaCase.InventoryItemModel.UpdateGuidForReprocessedDocument(inventoryId);

                    if (IsDistributionList(doc))
                    {
                        AddDistributionListMembers((DpsEmail)doc, inventoryId);
                    }

                    UpdateFilterDefinitions(doc);
                    LogExceptions(doc, inventoryId);
                }
                finally
                {
                    // Check if this was a reanalyzed item with different bitness than agent
                    // If so, we need to halt processing and begin storing reanalysis data for
                    // analysis in the opposite bitness
                    if (cmd.Parameters.Cast<SqlParameter>().ToList().FirstOrDefault(x => x.ParameterName == "@AnalysisAction") is SqlParameter analysisParam && (int)analysisParam.Value != (int)_processType)
                    {
                        DifferentBitnessDataQueued();
                    }

                    // This is the same detachment as in UpdateTopLevelDocument, done even when the
                    // insert threw.
                    cmd.Parameters.Clear();
                }
            }

            // This runs after the using block, so the chunk inserts use new commands and do not
            // collide with the detached shared parameters.
            WriteContainerChunkAnalyzerQueueItems(doc);
        }

        /// <summary>
        /// Converts the exceptions collected on a document into exception records keyed by agent,
        /// source and row id, with the root's directory as the source folder. The processing
        /// session is stamped on each record, and records are stored only when at least one exists.
        /// </summary>
        private void LogExceptions(DpsDocument item, int identity)
        {
            var sourceDir = Rootdocument.GetFullPath(EdaCase).GetDirectoryNameSafe();

            var exceptions = AnalyzerExceptions.ExceptionsFromItem(EdaCase, item, sourceDir, _agentInstanceId, Rootdocument.SourceId, identity);

            if (exceptions.Count > 0)
            {
                exceptions.ForEach(x => x.ProcSessId = ProcessingSessionId);
                EdaCase.ExceptionsModel.AddExceptions(exceptions);
            }
        }

        /// <summary>
        /// Registers the document's file type and, for emails, its sender domain with the case
        /// filters. The description check comes first, so a type seen without a description is not
        /// marked and can still be registered later. The domain comes from _mailParams as
        /// PopulateEmailParameters left it, which means "[unknown]" is registered for senders
        /// without a domain.
        /// </summary>
        private void UpdateFilterDefinitions(DpsDocument doc)
        {
            if (!string.IsNullOrEmpty(doc.FileTypeDesc) && FileTypesFiltered.Add(doc.FileType))
            {
                EdaCase.FiltersModel.Filters.FileTypeFilter?.AddFilterDefinition(doc.FileType, doc.FileTypeDesc, null);
            }

            if (doc.FileCat.IsEmail())
            {
                if (_mailParams["@Domain"].Value is string domain && !string.IsNullOrWhiteSpace(domain) && DomainsFiltered.Add(domain))
                {
                    EdaCase.FiltersModel.Filters.SenderDomainFilter?.AddFilterDefinition(domain);
                }
            }
        }

        private SqlCommand CreateCommand(DpsDocument item, bool isInsert = true)
        {
            // Top-level emails and communications are hashable here only when analysis does not
            // perform all hashing. For them, PopulateHashes leaves the hash columns empty and a
            // hashing queue entry is appended near the end.
            bool isHashableItem = !_analysisPerformsAllHashing && (item.IsTopLevelEmail() || FileCategoryExtensions.IsCommunication(item.FileCat));

            var commandTextBuilder = new StringBuilder();
            var cmd = new SqlCommand();

            // NOCOUNT suppresses the row-count messages that each of the many statements in the
            // batch would otherwise return.
            commandTextBuilder.AppendLine("SET NOCOUNT ON;");
            PopulateSharedParameters(item, commandTextBuilder, isHashableItem, isInsert);
            CopyParameterCollection(_sharedParameters, cmd);

            if (isInsert)
            {
                commandTextBuilder.AppendLine(InsertExpandedItem_Sql);
                PopulateAttachmentParameters(item);
                CopyParameterCollection(_listingParams, cmd);
            }
            else
            {
                // The root update uses only @CompositeName and @Size from the listing set, so only
                // those two are added. @HasChildren is taken from the attach manager instead of
                // the 0 default.
                _sharedParameters["@HasChildren"].Value = _attachMgr.Current.HasChildren;

                _listingParams["@CompositeName"].Value = item.CompositeName;
                _listingParams["@Size"].Value = item.Size;

                cmd.Parameters.Add(_listingParams["@CompositeName"]);
                cmd.Parameters.Add(_listingParams["@Size"]);

                commandTextBuilder.AppendLine(FinalizeRoot_Sql);
            }

            // A cached container path adds the MailStores statement, which runs after the item's
            // row exists in the same batch.
            if (!string.IsNullOrWhiteSpace(item.CachedContainerPath))
            {
                commandTextBuilder.AppendLine(InsertContainer_Sql);
                PopulateContainerParameters(item);
                CopyParameterCollection(_containerParams, cmd);
            }

            // Items not yet processed are only recorded and queued for analysis, with the current
            // node's Pid as CfgId. @AnalysisCompleted is set to 0 after copying, which still
            // reaches the command. The batch then returns without metadata, content, follow-up
            // queues or source counters.
            if (item.AppliedProcesses.HasFlag(SubProcessFlags.NotApplied))
            {
                commandTextBuilder.AppendLine(_queueForAnalysis_Sql);
                PopulateAnalysisParameters(AnalysisActionType.Default, _attachMgr?.Current?.Pid ?? 0, item.AdditionalData);
                CopyParameterCollection(_analysisQueueParams, cmd);
                _sharedParameters["@AnalysisCompleted"].Value = 0;

                cmd.CommandText = commandTextBuilder.ToString();
                return cmd;
            }

            if (item.SuperType == DpsItemSuperTypes.Edoc)
            {
                if (item.FileCat.IsNotesStore())
                {
                    commandTextBuilder.AppendLine(_edocExistCheck_Sql);
                }
                commandTextBuilder.AppendLine(_insertEdoc_Sql);
                PopulateEdocParameters(item);
                CopyParameterCollection(_edocParams, cmd);

                // Each custom property gets its own CustomProps insert, with its parameters added
                // straight to the command rather than taken from a shared dictionary.
                if (item.CustomProps.Count > 0)
                {
                    commandTextBuilder.AppendLine(
                        BuildExtendedPropInsertScript(item, cmd)
                        );
                }
            }
            else if (item.SuperType == DpsItemSuperTypes.Email)
            {
                var emailItem = (DpsEmail)item;

                commandTextBuilder.AppendLine(_insertEmail_Sql);
                PopulateEmailParameters(emailItem, isInsert);
                CopyParameterCollection(_mailParams, cmd);

                // Each email sub-table below has its own test. A single message can add several of
                // these inserts, each with its own parameter set.
                if (IsEmailAppointment(emailItem))
                {
                    commandTextBuilder.AppendLine(_insertEmailAppointmentSql);
                    PopulateEmailAppointmentParameters(emailItem);
                    CopyParameterCollection(_emailAppointmentParams, cmd);
                }

                if (IsEmailContact(emailItem))
                {
                    commandTextBuilder.AppendLine(_insertEmailContactSql);
                    PopulateEmailContactParameters(emailItem);
                    CopyParameterCollection(_emailContactParams, cmd);
                }

                if (IsEmailJournal(emailItem))
                {
                    commandTextBuilder.AppendLine(_insertEmailJournalSql);
                    PopulateEmailJournalParameters(emailItem);
                    CopyParameterCollection(_emailJournalParams, cmd);
                }

                if (IsEmailTask(emailItem))
                {
                    commandTextBuilder.AppendLine(_insertEmailTaskSql);
                    PopulateEmailTaskParameters(emailItem);
                    CopyParameterCollection(_emailTaskParams, cmd);
                }

                // Notes account, group and rule rows are added only when their data has at least
                // one non-empty field.
                if (NotesAccountContainsData(emailItem))
                {
                    commandTextBuilder.AppendLine(_insertNotesAccountSql);
                    PopulateNotesAccountParameters(emailItem);
                    CopyParameterCollection(_notesAccountParams, cmd);
                }

                if (NotesGroupContainsData(emailItem))
                {
                    commandTextBuilder.AppendLine(_insertNotesGroupSql);
                    PopulateNotesGroupParameters(emailItem);
                    CopyParameterCollection(_notesGroupParams, cmd);
                }

                if (NotesRuleContainsData(emailItem))
                {
                    commandTextBuilder.AppendLine(_insertNotesRuleSql);
                    PopulateNotesRuleParameters(emailItem);
                    CopyParameterCollection(_notesRuleParams, cmd);
                }
            }
            else if (item.SuperType == DpsItemSuperTypes.Communication)
            {
                var communicationItem = (DpsCommunication)item;
                commandTextBuilder.AppendLine(_insertCommunication_Sql);
                PopulateCommunicationParameters(communicationItem);
                CopyParameterCollection(_communicationParams, cmd);
            }

            // handle IBM Notes items that need to be queued to Lotus Analyzer
            if (_processType == ProcessType._64Bit && item.FileCat.IsNotesStore())
            {
                // A 64-bit writer sends Notes stores to Lotus analysis, with the current
                // ContainerId as CfgId, and leaves the row marked not analyzed. The caller's
                // finally block then compares this @AnalysisAction with _processType.
                commandTextBuilder.AppendLine(_queueForAnalysis_Sql);
                PopulateAnalysisParameters(AnalysisActionType.Lotus, _attachMgr?.Current?.ContainerId ?? 0, item.AdditionalData);
                CopyParameterCollection(_analysisQueueParams, cmd);
                _sharedParameters["@AnalysisCompleted"].Value = 0;
            }

            if (item.OriginatorCat.IsForensicImage())
            {
                // The timestamp update comes after the insert or finalize statement, so the row it
                // targets exists by then.
                commandTextBuilder.AppendLine(_setForensicImageData_Sql);
                PopulateForensicImageParameters(item);
                CopyParameterCollection(_forensicImageParams, cmd);
            }

            // Content rows are written when there is content or at least content headers.
            // PopulateContentParameters also sets @ContentPresent on the shared parameters already
            // copied into the command.
            if (item.ContentSize > 0 || !string.IsNullOrEmpty(item.ContentHeaders))
            {
                commandTextBuilder.AppendLine(InsertContent_Sql);
                PopulateContentParameters(item);
                CopyParameterCollection(_contentParams, cmd);
            }

            if (EdaCase.Properties.IndexingEnabled) 
                commandTextBuilder.AppendLine(_queueForIndexing_Sql);

            if (IsOcrable(item))
            {
                bool sourceIsIbmNotesStore;
                // For items from archives or forensic images, the Notes check looks through the
                // ancestors' mail store categories. Other items use their own originator category.
                if (item.OriginatorCat.IsArchiveOrForensicImage())
                {
                    sourceIsIbmNotesStore = item.MailStoreCat.IsNotesStore();
                    // The loop walks up the parent chain and stops at the first ancestor whose
                    // MailStoreCat is a Notes store, or at the top. Example: a file in a zip
                    // attached to a message from a Notes store. The item's own MailStoreCat is
                    // checked first, then the zip's, then the message's, which sets the flag and
                    // ends the loop.
                    for (DpsDocument parent = item.Parent; (!sourceIsIbmNotesStore && parent != null); sourceIsIbmNotesStore = parent.MailStoreCat.IsNotesStore(), parent = parent.Parent) { }
                }
                else
                {
                    sourceIsIbmNotesStore = item.OriginatorCat.IsNotesStore();
                }

                commandTextBuilder.AppendLine(sourceIsIbmNotesStore ? _queueOcrByContainerSql : _queueForOcrSql);
            }

            if (IsEligibleForLangId(item))
                commandTextBuilder.AppendLine(_queueForLangId_Sql);

            if (isHashableItem)
            {
                // When EDL compatibility is on, items from an OutlookStore, Mbox or Dbx store, and
                // msg or MIME mail files, get an EDL compatibility entry instead of the email or
                // communication hashing entry.
                if (EdaCase.Properties.EDLCompatibilityEnabled &&
                    (
                        item.MailStoreCat == FileCategory.OutlookStore
                        || item.MailStoreCat == FileCategory.Mbox
                        || item.MailStoreCat == FileCategory.Dbx
                        || item.FileCat == FileCategory.MailFileMsg
                        || item.FileCat == FileCategory.MailFileMime
                        || item.FileCat == FileCategory.MailFileMsg
                    )
                )
                {
                    commandTextBuilder.AppendLine(item.IsOutlookPstItem() ? _queueForEDLCompatByContainerSql : _queueForEDLCompatSql);
                }
                else if (item.SuperType == DpsItemSuperTypes.Email)
                {
                    commandTextBuilder.AppendLine(_queueForEmailHashingSql);
                }
                else if (item.SuperType == DpsItemSuperTypes.Communication)
                {
                    commandTextBuilder.AppendLine(_queueForCommunicationHashingSql);
                }
            }

            // The counters go last so they are added only after every earlier statement in the
            // batch has run without error.
            commandTextBuilder.AppendLine(UpdateSourceCounters_Sql);
            cmd.CommandText = commandTextBuilder.ToString();
            return cmd;
        }

        private void PopulateCommunicationParameters(DpsCommunication item)
        {
            _communicationParams["@EntryId"].Value = item.EntryId;
            _communicationParams["@CommunicationType"].Value = item.CommunicationType;
            _communicationParams["@Imei"].Value = item.Imei;
            _communicationParams["@DailyThreadId"].Value = item.DailyThreadId;
            _communicationParams["@MasterThreadId"].Value = item.MasterThreadId;
            _communicationParams["@Application"].Value = item.Application;
            _communicationParams["@Subject"].Value = item.Subject;
            _communicationParams["@From"].Value = item.From;
            _communicationParams["@ContactFrom"].Value = item.ContactFrom;
            _communicationParams["@To"].Value = item.To;
            _communicationParams["@ContactTo"].Value = item.ContactTo;
            // DateSent goes through ToSqlDateTime like the other dates written here. The text
            // fields of a communication are bound without SanitizeMetadata.
            _communicationParams["@DateSent"].Value = item.DateSent.ToSqlDateTime();
            _communicationParams["@CallDuration"].Value = item.CallDuration;
            _communicationParams["@Status"].Value = item.Status;
            _communicationParams["@Deleted"].Value = item.Deleted;
        }

        private string BuildExtendedPropInsertScript(DpsDocument item, SqlCommand command)
        {
            var headerBuilder = new StringBuilder();
            SqlParameter param;
            var i = 0;
            string fieldNameParam = string.Empty;
            string fieldValueParam = string.Empty;

            foreach (var field in item.CustomProps)
            {
                fieldNameParam = FormattedParamName("@FieldName", i);
                fieldValueParam = FormattedParamName("@FieldValue", i);

                headerBuilder.AppendLine(string.Format(_insertCustomPropSql, fieldNameParam, fieldValueParam));

                param = GenerateParams(fieldNameParam, field.FieldName?.SanitizeMetadata() ?? string.Empty);
                command.Parameters.Add(param);

                param = GenerateParams(fieldValueParam, field.FieldValue?.SanitizeMetadata() ?? string.Empty);
                command.Parameters.Add(param);
                i++;
            }

            return headerBuilder.ToString();
        }

        /// <summary>
        /// The (name, value) constructor lets SqlClient infer the parameter type from the value.
        /// </summary>
        private SqlParameter GenerateParams(string paramName, object value)
        {
            return new SqlParameter(paramName, value);
        }

        private string FormattedParamName(string paramName, int i)
        {
            return $"{paramName}{i}";
        }

        /// <summary>
        /// Decides whether to queue OCR, with each rule returning false early. OCR must be enabled
        /// during analysis, the analysis level must be Full, the file type must be listed, and the
        /// item must not be encrypted but undecrypted. For image categories, items with valid text
        /// but no images are skipped. With the text-and-images limit on, items whose ContentSize
        /// exceeds OcrMaxAllowableTextSize are skipped; for example, size 5000 against a limit of
        /// 1000 returns false.
        /// </summary>
        private bool IsOcrable(DpsDocument doc)
        {
            if (!EdaCase.Properties.QueueForOcrDuringAnalysis)
                return false;

            if (EdaCase.Properties.AnalysisLevel != AnalysisLevels.Full)
                return false;

            if (!_ocrFileTypes.Contains(doc.FileType.ToString()))
                return false;

            // The == true and == false comparisons exclude null, so an unknown encryption state
            // does not block OCR.
            if (doc.IsEncrypted == true && doc.IsDecrypted == false)
                return false;

            if (doc.FileCat.IsImage())
            {
                if (!doc.HasImages && doc.HasValidContent)
                    return false;

                if (doc.HasImages && doc.HasValidContent && EdaCase.Properties.OcrLimitOcrWithTextAndImages && doc.ContentSize > EdaCase.Properties.OcrMaxAllowableTextSize)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Requires language recognition to be on, content still unprocessed, a positive
        /// ContentSize and no content exclusion filter hit; any of these failing keeps the item out
        /// of the queue.
        /// </summary>
        private bool IsEligibleForLangId(DpsDocument doc)
        {
            return EdaCase.Properties.LanguageRecognitionEnabled && doc.SubProcessState(SubProcessFlags.Content) == SubProcessStates.Unprocessed && doc.ContentSize > 0 && doc.FileContentExcludeFilter == 0;
        }

        /// <summary>
        /// Only values change here. The parameters are copied into the command afterwards by the
        /// caller, and the Default and Lotus paths share them.
        /// </summary>
        private void PopulateAnalysisParameters(AnalysisActionType actionType, int cfgId, string additionalData)
        {
            _analysisQueueParams["@AnalysisAction"].Value = (int)actionType;
            _analysisQueueParams["@CfgId"].Value = cfgId;
            _analysisQueueParams["@AdditionalData"].Value = additionalData;
        }

        /// <summary>
        /// Example: with a home directory of C:\Case, a cached path of C:\Case\Cache\A.pst is
        /// stored as cache\a.pst, lower-cased and relative. Without a cached path, IsCached is 0
        /// and CachePath is an empty string rather than NULL.
        /// </summary>
        private void PopulateContainerParameters(DpsDocument item)
        {
            string rel = null;

            if (!string.IsNullOrWhiteSpace(item.CachedContainerPath))
            {
                _containerParams["@IsCached"].Value = true;
                rel = item.CachedContainerPath.ToLower().Replace(EdaCase.HomeDir.ToLower().AddBackslash(), string.Empty);
            }
            else
            {
                _containerParams["@IsCached"].Value = false;
            }

            _containerParams["@CachePath"].Value = rel ?? string.Empty;
            // MailstoreId in the container statement is set only when the document's own category
            // is a mail store.
            _containerParams["@IsMailStore"].Value = FileCategoryExtensions.IsMailStore(item.FileCat);
        }

        /// <summary>
        /// Hierarchy links (MailStoreId, InventoryPid, Pid) come from the attach manager's current
        /// node, while DirectoryId and CustodianId are inherited from the root. An unset Uuid is
        /// stored as an empty string in the CHAR(38) column.
        /// </summary>
        private void PopulateAttachmentParameters(DpsDocument item)
        {
            _listingParams["@Uuid"].Value = item.Uuid ?? "";
            _listingParams["@CompositeName"].Value = item.CompositeName;
            _listingParams["@CompositeUri"].Value = item.CompositeUri;

            _listingParams["@DirectoryId"].Value = Rootdocument.DirectoryId;
            _listingParams["@CustodianId"].Value = Rootdocument.CustodianId;
            _listingParams["@MailStoreId"].Value = _attachMgr.Current.MailstoreId;
            _listingParams["@InventoryPid"].Value = _attachMgr.Current.InventoryPid;
            _listingParams["@Pid"].Value = _attachMgr.Current.Pid;
            _listingParams["@Lvl"].Value = item.Depth;
            _listingParams["@EmbedOffset"].Value = item.EmbedOffset;

            _listingParams["@Size"].Value = item.Size;
            _listingParams["@CompressedSize"].Value = item.CompressedSize;
        }

        private void PopulateSharedParameters(DpsDocument item, StringBuilder commandTextBuilder, bool isHashableItem, bool isInsert = false)
        {
            _sharedParameters["@AnalysisCompleted"].Value = 1;
            _sharedParameters["@ProcSessId"].Value = ProcessingSessionId;
            _sharedParameters["@FamilyPid"].Value = _attachMgr.Current.FamilyPid;
            _sharedParameters["@ContainerId"].Value = _attachMgr.Current.ContainerId;
            _sharedParameters["@ContentPresent"].Value = 0;
            _sharedParameters["@EmailHashVersion"].Value = 0;
            _sharedParameters["@MetaType"].Value = (int)item.SuperType;
            _sharedParameters["@Nist"].Value = 0;
            _sharedParameters["@Hash"].Value = string.Empty;
            _sharedParameters["@Md5Hash"].Value = string.Empty;
            _sharedParameters["@Sha1Hash"].Value = string.Empty;
            _sharedParameters["@CustomFileHash"].Value = 0;

            PopulateSourceCounterParameters(item, isInsert);
            // Only depth-0 documents, the roots, are flagged as finalizers.
            _sharedParameters["@IsFinalizer"].Value = item.Depth == 0;

            PopulateHashes(item, isHashableItem, isInsert);

            // The date-filter bounds are computed from the item's timestamps and the case's
            // minimum date, then converted to SMALLDATETIME range values.
            AnalyzerFilters.FilterDateRangeTimeStamps(item, EdaCase.Properties.MinDateFilter, out DateTime minDate, out DateTime maxDate);
            _sharedParameters["@MinDate"].Value = minDate.ToSqlSmallDate();
            _sharedParameters["@MaxDate"].Value = maxDate.ToSqlSmallDate();

            if (item.FiltersHit.HasFlag(FilterFlags.DeNist))
            {
                _sharedParameters["@Nist"].Value = 1;
            }
            else if (item.FiltersHit.HasFlag(FilterFlags.CustomFileHash))
            {
                _sharedParameters["@CustomFileHash"].Value = 1;
            }

            _sharedParameters["@NistStatus"].Value = 0;
            _sharedParameters["@SourceId"].Value = Rootdocument.SourceId;
            _sharedParameters["@Filename"].Value = item.FileTitle;
            _sharedParameters["@RootCompositeUri"].Value = item.CompositeUri;
            _sharedParameters["@Originator"].Value = item.OriginatorCat;
            _sharedParameters["@ParentCat"].Value = item.ParentFileCat;
            _sharedParameters["@FileCat"].Value = item.FileCat;
            _sharedParameters["@FileType"].Value = item.FileType;
            _sharedParameters["@FileTypeDesc"].Value = item.FileTypeDesc;
            _sharedParameters["@MimeType"].Value = item.MimeType;
            _sharedParameters["@Platform"].Value = item.PlatformFlags;
            _sharedParameters["@ContentType"].Value = item.ContentFlags;
            _sharedParameters["@StorageMethod"].Value = item.StorageFlags;
            // Null extensions and suspect flags become DBNull, which is why those parameters are
            // marked nullable.
            _sharedParameters["@DocExt"].Value = (object)item.DocExt ?? DBNull.Value;
            _sharedParameters["@IsSuspectExt"].Value = (object)item.IsSuspectExt ?? DBNull.Value;
            // Each status column stores the item's SubProcessState for the matching subprocess
            // flag, cast by SqlClient to TINYINT.
            _sharedParameters["@DigestStatus"].Value = item.SubProcessState(SubProcessFlags.Hash);
            _sharedParameters["@IdentStatus"].Value = item.SubProcessState(SubProcessFlags.Identify);
            _sharedParameters["@ListingStatus"].Value = item.SubProcessState(SubProcessFlags.Expand);
            _sharedParameters["@MetaStatus"].Value = item.SubProcessState(SubProcessFlags.Meta);
            _sharedParameters["@ContentStatus"].Value = item.SubProcessState(SubProcessFlags.Content);
            _sharedParameters["@HasChildren"].Value = 0;

            if (item.Depth == 0)
            {
                _sharedParameters["@IsExportable"].Value = !item.FileCat.IsMailStore() &&
                                                !item.FileCat.IsArchiveOrForensicImage() &&
                                                !item.FileCat.IsForensicImageSegmentFile() &&
                                                !item.FileCat.IsUfdr();
            }
            else
            {
                _sharedParameters["@IsExportable"].Value = true;
            }

            // A null password is stored as an empty string, and a null Encrypted state becomes
            // false through GetValueOrDefault.
            _sharedParameters["@Password"].Value = item.Password ?? string.Empty;
            _sharedParameters["@Encrypted"].Value = item.IsEncrypted.GetValueOrDefault();
            _sharedParameters["@Decrypted"].Value = item.IsDecrypted;

            _sharedParameters["@IsCompound"].Value = item.IsCompound;
            _sharedParameters["@IsCompoundChild"].Value = item.IsCompoundChild;
            _sharedParameters["@AnalyzerQueueId"].Value = -1;
            _sharedParameters["@ExtractedNativeFilePath"].Value = item.ExtractedNativeFilePath ?? (object)DBNull.Value;
        }

        /// <summary>
        /// Fills MD5, SHA-1 and the deduplication hash. isHashableItem already requires that
        /// analysis does not perform all hashing, so the first check reduces to isHashableItem.
        /// Such items keep the empty hashes PopulateSharedParameters set and get a hashing queue
        /// entry instead. The dedupe hash is computed only when deduplication is enabled, from the
        /// item, whether it descends from an email, the root's custodian and the case's method.
        /// </summary>
        private void PopulateHashes(DpsDocument item, bool isHashableItem, bool isInsert)
        {
            if (isHashableItem && !_analysisPerformsAllHashing)
                return;

            // Null MD5 or SHA-1 values leave the empty-string defaults in place rather than
            // writing NULL.
            if (item.Md5 != null)
            {
                _sharedParameters["@Md5Hash"].Value = item.Md5;
            }

            if (item.Sha1 != null)
            {
                _sharedParameters["@Sha1Hash"].Value = item.Sha1;
            }

            if (!EdaCase.Properties.DeduplicationEnabled)
                return;

            bool isEmailDescendant = AttachManager.IsEmailDescendant(item);

            var dedupeHash = DeduplicationHashProvider.GetHashValueToUseForDpsDoc(item, isEmailDescendant, Rootdocument.CustodianId, EdaCase.Properties.DeduplicationMethod);
            _sharedParameters["@Hash"].Value = dedupeHash;
        }

        private void PopulateContentParameters(DpsDocument item)
        {
            if (item.HasValidContent)
            {
                _contentParams["@ContentSource"].Value = (int)IXVARO.EdaData.Contents.ContentItem.ContentItemSources.dtSearch;
                _sharedParameters["@ContentPresent"].Value = 1;
            }
            else
            {
                _contentParams["@ContentSource"].Value = (int)IXVARO.EdaData.Contents.ContentItem.ContentItemSources.InvalidContent;
                _sharedParameters["@ContentPresent"].Value = 0;
            }

            _contentParams["@ContentSize"].Value = item.ContentSize;
            _contentParams["@ContentIsFile"].Value = item.IsContentInStorage;
            _contentParams["@ContentHeaders"].Value = item.ContentHeaders ?? string.Empty;

            // Storage paths are stored lower-cased and relative to the case home, in the same way
            // as cached container paths. Otherwise the text goes inline into the NVARCHAR(MAX)
            // column.
            if (item.IsContentInStorage)
            {
                _contentParams["@Content"].Value = item.ContentStorage.ToLower().Replace(EdaCase.HomeDir.ToLower().AddBackslash(), string.Empty);
            }
            else
            {
                _contentParams["@Content"].Value = item.Content;
            }
        }

        private void PopulateEmailParameters(DpsEmail item, bool isInsert)
        {
            // The mail client label depends on the store or file category. OutlookStore stores and
            // msg files are labelled "outlook", Notes stores "lotus notes", and Mbox, Dbx and MIME
            // mail files the generic MIME label. Anything else gets an empty string.
            if (item.MailStoreCat == FileCategory.OutlookStore || item.FileCat == FileCategory.MailFileMsg || item.FileCat == FileCategory.MailFileMsg)
            {
                _mailParams["@EmailClient"].Value = "outlook";
            }
            else if (item.MailStoreCat == FileCategory.LotusNotesStore)
            {
                _mailParams["@EmailClient"].Value = "lotus notes";
            }
            else if (item.MailStoreCat == FileCategory.Mbox || item.MailStoreCat == FileCategory.Dbx || item.FileCat == FileCategory.MailFileMime)
            {
                _mailParams["@EmailClient"].Value = "outlook express"; // A generic term for mime emails
            }
            else
            {
                _mailParams["@EmailClient"].Value = string.Empty;
            }

            // The row stores UnRead, so the item's Read flag is inverted here.
            _mailParams["@UnRead"].Value = !item.Read;
            _mailParams["@UnSent"].Value = item.UnSent;
            _mailParams["@ReadReceipt"].Value = item.ReadReciept;
            _mailParams["@DelivReceipt"].Value = item.DeliveryReceipt;
            _mailParams["@IsPrivate"].Value = item.IsPrivate;
            _mailParams["@IsInsert"].Value = isInsert;
            _mailParams["@IsEmailDescendant"].Value = AttachManager.IsEmailDescendant(item);
            _mailParams["@Importance"].Value = item.Importance;
            _mailParams["@Sensitivity"].Value = item.Sensitivity;
            _mailParams["@FlagIcon"].Value = item.FlagIcon;
            _mailParams["@Label"].Value = item.Label;
            _mailParams["@IconIndex"].Value = item.IconIndex;
            _mailParams["@CodePage"].Value = item.MessageCodePage;
            _mailParams["@Subject"].Value = item.Subject?.SanitizeMetadata() ?? string.Empty;
            // The sender is cut to its first 450 characters after sanitizing.
            _mailParams["@From"].Value = item.From.ToString().SanitizeMetadata().Left(450);
            // A blank sender domain is stored as "[unknown]". UpdateFilterDefinitions later
            // registers that value as a domain filter.
            _mailParams["@Domain"].Value = (string.IsNullOrWhiteSpace(item.FromDomain) ? "[unknown]" : item.FromDomain);
            _mailParams["@To"].Value = item.To.ToString().SanitizeMetadata();
            _mailParams["@Cc"].Value = item.Cc.ToString().SanitizeMetadata();
            _mailParams["@Bcc"].Value = item.Bcc.ToString().SanitizeMetadata();
            _mailParams["@Attach"].Value = item.DisplayAttachments ?? string.Empty;
            _mailParams["@EntryId"].Value = item.EntryId?.SanitizeMetadata() ?? string.Empty;
            _mailParams["@ConversationTopic"].Value = item.ConversationTopic?.SanitizeMetadata() ?? string.Empty;
            _mailParams["@ConversationIndex"].Value = item.ConversationIndex?.SanitizeMetadata() ?? string.Empty;
            // GetConversationId derives this from ConversationIndex with a length that matches the
            // database column, not from a separate conversation field.
            _mailParams["@ConversationID"].Value = GetConversationId(item);
            _mailParams["@InReplyToID"].Value = item.InReplyToId?.SanitizeMetadata() ?? string.Empty;
            _mailParams["@IntMsgId"].Value = item.IntMsgId?.SanitizeMetadata() ?? string.Empty;
            _mailParams["@MsgClass"].Value = item.MessageClass?.SanitizeMetadata() ?? string.Empty;
            _mailParams["@Headers"].Value = item.MessageHeaders?.SanitizeMetadata() ?? string.Empty;
            _mailParams["@ContentHash"].Value = item.ContentHash ?? string.Empty;
            _mailParams["@Sent"].Value = item.Sent.ToSqlDateTime();
            _mailParams["@Received"].Value = item.Received.ToSqlDateTime();
            _mailParams["@LastVerbExecutionTime"].Value = item.LastVerbExecutionTime.ToSqlDateTime();
            _mailParams["@FlagDueBy"].Value = item.FlagDueBy.ToSqlDateTime();

            // Categories and Keywords store NULL for null or empty strings. SubjectPrefix,
            // LastVerbExecuted and FlagStatus store NULL only for null, so an empty value there is
            // stored as an empty string.
            if (string.IsNullOrEmpty(item.Categories))
                _mailParams["@Categories"].Value = DBNull.Value;
            else
                _mailParams["@Categories"].Value = item.Categories.SanitizeMetadata();

            if (string.IsNullOrEmpty(item.Keywords))
                _mailParams["@Keywords"].Value = DBNull.Value;
            else
                _mailParams["@Keywords"].Value = item.Keywords.SanitizeMetadata();

            if (item.SubjectPrefix == null)
                _mailParams["@SubjectPrefix"].Value = DBNull.Value;
            else
                _mailParams["@SubjectPrefix"].Value = item.SubjectPrefix.SanitizeMetadata();

            if (item.LastVerbExecuted == null)
                _mailParams["@LastVerbExecuted"].Value = DBNull.Value;
            else
                _mailParams["@LastVerbExecuted"].Value = item.LastVerbExecuted.SanitizeMetadata();

            if (item.FlagStatus == null)
                _mailParams["@FlagStatus"].Value = DBNull.Value;
            else
                _mailParams["@FlagStatus"].Value = item.FlagStatus.SanitizeMetadata();
        }

        /// <summary>
        /// Besides Appointment and MeetingRequest, this also accepts the Note and Unknown mappings,
        /// so those messages get an EmailAppointments row as well.
        /// </summary>
        private static bool IsEmailAppointment(DpsEmail item)
        {
            return item.MessageClassMapping == MessageClassMappings.Note ||
                   item.MessageClassMapping == MessageClassMappings.Unknown ||
                   item.MessageClassMapping == MessageClassMappings.Appointment ||
                   item.MessageClassMapping == MessageClassMappings.MeetingRequest;
        }


        private void PopulateEmailAppointmentParameters(DpsEmail item)
        {
            _emailAppointmentParams["@IsAllDayEvent"].Value = item.AppointmentData.IsAllDayEvent;
            _emailAppointmentParams["@IsRecurring"].Value = item.AppointmentData.IsRecurring;
            _emailAppointmentParams["@Organizer"].Value = item.AppointmentData.Organizer.ToString().SanitizeMetadata();
            _emailAppointmentParams["@Location"].Value = item.AppointmentData.Location?.SanitizeMetadata() ?? string.Empty;
            _emailAppointmentParams["@Required"].Value = item.AppointmentData.Required.ToString().SanitizeMetadata();
            _emailAppointmentParams["@Optional"].Value = item.AppointmentData.Optional.ToString().SanitizeMetadata();
            _emailAppointmentParams["@AppointmentStart"].Value = item.AppointmentData.StartTime.ToSqlDateTime();
            _emailAppointmentParams["@AppointmentEnd"].Value = item.AppointmentData.EndTime.ToSqlDateTime();
            _emailAppointmentParams["@RecurrenceType"].Value = item.AppointmentData.RecurrenceType.SanitizeMetadata();
            // A missing recurrence pattern becomes DBNull, which the parameter was declared
            // nullable for. The other appointment text fields are always sanitized strings.
            _emailAppointmentParams["@RecurrencePattern"].Value = item.AppointmentData.RecurrencePattern?.SanitizeMetadata() ?? (object)DBNull.Value;
            _emailAppointmentParams["@MeetingStatus"].Value = item.AppointmentData.MeetingStatus.SanitizeMetadata();
            _emailAppointmentParams["@Resources"].Value = item.AppointmentData.Resources.ToString().SanitizeMetadata();
            _emailAppointmentParams["@AppointmentType"].Value = item.AppointmentData.AppointmentType.SanitizeMetadata();
        }

        private static bool IsEmailContact(DpsEmail item)
        {
            return item.MessageClassMapping == MessageClassMappings.Contact;
        }

        /// <summary>
        /// Every contact field is stored through SanitizeMetadata, and the birthday and anniversary
        /// dates through ToSqlDateTime.
        /// </summary>
        private void PopulateEmailContactParameters(DpsEmail item)
        {
            _emailContactParams["@Birthday"].Value = item.ContactData.Birthday.ToSqlDateTime();
            _emailContactParams["@WeddingAnniversary"].Value = item.ContactData.WeddingAnniversary.ToSqlDateTime();
            _emailContactParams["@DisplayName"].Value = item.ContactData.DisplayName.SanitizeMetadata();
            _emailContactParams["@DisplayNamePrefix"].Value = item.ContactData.DisplayNamePrefix.SanitizeMetadata();
            _emailContactParams["@BusinessAddress"].Value = item.ContactData.BusinessAddress.SanitizeMetadata();
            _emailContactParams["@BusinessPhone"].Value = item.ContactData.BusinessPhone.SanitizeMetadata();
            _emailContactParams["@BusinessPhone2"].Value = item.ContactData.BusinessPhone2.SanitizeMetadata();
            _emailContactParams["@BusinessHomePage"].Value = item.ContactData.BusinessHomePage.SanitizeMetadata();
            _emailContactParams["@BusinessFax"].Value = item.ContactData.BusinessFax.SanitizeMetadata();
            _emailContactParams["@Company"].Value = item.ContactData.Company.SanitizeMetadata();
            _emailContactParams["@CompanyMainPhone"].Value = item.ContactData.CompanyMainPhone.SanitizeMetadata();
            _emailContactParams["@OfficeLocation"].Value = item.ContactData.OfficeLocation.SanitizeMetadata();
            _emailContactParams["@HomeAddress"].Value = item.ContactData.HomeAddress.SanitizeMetadata();
            _emailContactParams["@HomeFax"].Value = item.ContactData.HomeFax.SanitizeMetadata();
            _emailContactParams["@HomePhone"].Value = item.ContactData.HomePhone.SanitizeMetadata();
            _emailContactParams["@HomePhone2"].Value = item.ContactData.HomePhone2.SanitizeMetadata();
            _emailContactParams["@CellularPhone"].Value = item.ContactData.CellularPhone.SanitizeMetadata();
            _emailContactParams["@GovernmentId"].Value = item.ContactData.GovernmentId.SanitizeMetadata();
            _emailContactParams["@DepartmentName"].Value = item.ContactData.DepartmentName.SanitizeMetadata();
            _emailContactParams["@ManagerName"].Value = item.ContactData.ManagerName.SanitizeMetadata();
            _emailContactParams["@JobTitle"].Value = item.ContactData.JobTitle.SanitizeMetadata();
            _emailContactParams["@OtherAddress"].Value = item.ContactData.OtherAddress.SanitizeMetadata();
            _emailContactParams["@AssistantName"].Value = item.ContactData.AssistantName.SanitizeMetadata();
            _emailContactParams["@AssistantPhone"].Value = item.ContactData.AssistantPhone.SanitizeMetadata();
            _emailContactParams["@PersonalHomePage"].Value = item.ContactData.PersonalHomePage.SanitizeMetadata();
            _emailContactParams["@InstantMessengerAddress"].Value = item.ContactData.InstantMessengerAddress.SanitizeMetadata();
            _emailContactParams["@Spouse"].Value = item.ContactData.Spouse.SanitizeMetadata();
            _emailContactParams["@CustomerId"].Value = item.ContactData.CustomerId.SanitizeMetadata();
            _emailContactParams["@ContactEmail"].Value = item.ContactData.ContactEmail.SanitizeMetadata();
            _emailContactParams["@ContactEmailDisplayAs"].Value = item.ContactData.ContactEmailDisplayAs.SanitizeMetadata();
            _emailContactParams["@ContactEmail2"].Value = item.ContactData.ContactEmail2.SanitizeMetadata();
            _emailContactParams["@ContactEmail2DisplayAs"].Value = item.ContactData.ContactEmail2DisplayAs.SanitizeMetadata();
            _emailContactParams["@ContactEmail3"].Value = item.ContactData.ContactEmail3.SanitizeMetadata();
            _emailContactParams["@ContactEmail3DisplayAs"].Value = item.ContactData.ContactEmail3DisplayAs.SanitizeMetadata();
        }

        private static bool IsEmailJournal(DpsEmail item)
        {
            return item.MessageClassMapping == MessageClassMappings.Journal;
        }

        private void PopulateEmailJournalParameters(DpsEmail item)
        {
            _emailJournalParams["@StartTime"].Value = item.JournalData.StartTime.ToSqlDateTime();
            _emailJournalParams["@EndTime"].Value = item.JournalData.EndTime.ToSqlDateTime();
            _emailJournalParams["@JournalType"].Value = item.JournalData.JournalType.SanitizeMetadata();
            _emailJournalParams["@JournalTypeDescription"].Value = item.JournalData.JournalTypeDescription.SanitizeMetadata();
        }

        private static bool IsEmailTask(DpsEmail item)
        {
            return item.MessageClassMapping == MessageClassMappings.Task;
        }

        private void PopulateEmailTaskParameters(DpsEmail item)
        {
            _emailTaskParams["@IsTeamTask"].Value = item.TaskData.IsTeamTask;
            _emailTaskParams["@IsTaskCompleted"].Value = item.TaskData.IsTaskCompleted;
            _emailTaskParams["@PercentComplete"].Value = item.TaskData.PercentComplete;
            _emailTaskParams["@ActualWork"].Value = item.TaskData.ActualWork;
            _emailTaskParams["@TotalWork"].Value = item.TaskData.TotalWork;
            _emailTaskParams["@DueDate"].Value = item.TaskData.DueDate.ToSqlDateTime();
            _emailTaskParams["@StartDate"].Value = item.TaskData.StartDate.ToSqlDateTime();
            _emailTaskParams["@CompletedDate"].Value = item.TaskData.CompletedDate.ToSqlDateTime();
            _emailTaskParams["@CommonStartTime"].Value = item.TaskData.CommonStartTime.ToSqlDateTime();
            _emailTaskParams["@CommonEndTime"].Value = item.TaskData.CommonEndTime.ToSqlDateTime();
            _emailTaskParams["@Delegator"].Value = item.TaskData.Delegator.SanitizeMetadata();
            _emailTaskParams["@DelegationState"].Value = item.TaskData.DelegationState.SanitizeMetadata();
            _emailTaskParams["@Owner"].Value = item.TaskData.Owner.SanitizeMetadata();
            _emailTaskParams["@Ownership"].Value = item.TaskData.Ownership.SanitizeMetadata();
            _emailTaskParams["@Status"].Value = item.TaskData.Status.SanitizeMetadata();
            _emailTaskParams["@Companies"].Value = item.TaskData.Companies.SanitizeMetadata();
            _emailTaskParams["@Priority"].Value = item.TaskData.Priority.SanitizeMetadata();
            _emailTaskParams["@TaskType"].Value = item.TaskData.TaskType.SanitizeMetadata();
        }

        /// <summary>
        /// A Notes account row is written when any one of the five fields has text.
        /// </summary>
        private static bool NotesAccountContainsData(DpsEmail item)
        {
            Account acct = item.AccountData;
            return !string.IsNullOrEmpty(acct.Author)
                || !string.IsNullOrEmpty(acct.Name)
                || !string.IsNullOrEmpty(acct.Server)
                || !string.IsNullOrEmpty(acct.LoginName)
                || !string.IsNullOrEmpty(acct.Protocol);
        }

        private void PopulateNotesAccountParameters(DpsEmail item)
        {
            _notesAccountParams["@Author"].Value = item.AccountData.Author.SanitizeMetadata();
            _notesAccountParams["@Name"].Value = item.AccountData.Name.SanitizeMetadata();
            _notesAccountParams["@Server"].Value = item.AccountData.Server.SanitizeMetadata();
            _notesAccountParams["@LoginName"].Value = item.AccountData.LoginName.SanitizeMetadata();
            _notesAccountParams["@Protocol"].Value = item.AccountData.Protocol.SanitizeMetadata();
        }

        private static bool NotesGroupContainsData(DpsEmail item)
        {
            Group grp = item.GroupData;
            return !string.IsNullOrEmpty(grp.ListName)
                || !string.IsNullOrEmpty(grp.GroupType)
                || !string.IsNullOrEmpty(grp.ListDescription)
                || !string.IsNullOrEmpty(grp.ListOwner);
        }

        private void PopulateNotesGroupParameters(DpsEmail item)
        {
            _notesGroupParams["@ListName"].Value = item.GroupData.ListName.SanitizeMetadata();
            _notesGroupParams["@GroupType"].Value = item.GroupData.GroupType.SanitizeMetadata();
            _notesGroupParams["@ListDescription"].Value = item.GroupData.ListDescription.SanitizeMetadata();
            _notesGroupParams["@ListOwner"].Value = item.GroupData.ListOwner.SanitizeMetadata();
        }

        private static bool NotesRuleContainsData(DpsEmail item)
        {
            Rule rule = item.RuleData;
            return !string.IsNullOrEmpty(rule.IsEnabled)
                || !string.IsNullOrEmpty(rule.Conditions)
                || !string.IsNullOrEmpty(rule.Actions)
                || !string.IsNullOrEmpty(rule.Exceptions);
        }

        private void PopulateNotesRuleParameters(DpsEmail item)
        {
            // IsEnabled is bound as stored in the rule data, while the other three rule fields
            // pass through SanitizeMetadata.
            _notesRuleParams["@IsEnabled"].Value = item.RuleData.IsEnabled;
            _notesRuleParams["@Conditions"].Value = item.RuleData.Conditions.SanitizeMetadata();
            _notesRuleParams["@Actions"].Value = item.RuleData.Actions.SanitizeMetadata();
            _notesRuleParams["@Exceptions"].Value = item.RuleData.Exceptions.SanitizeMetadata();
        }

        /// <summary>
        /// The SuperType check comes first, so the casts to DpsEmail are reached only for email
        /// documents. A list that is null or empty does not count as a distribution list.
        /// </summary>
        private static bool IsDistributionList(DpsDocument doc)
        {
            return doc.SuperType == DpsItemSuperTypes.Email
                && (doc as DpsEmail).MessageClassMapping == MessageClassMappings.DistributionList
                && (doc as DpsEmail).DistributionList is not null
                && (doc as DpsEmail).DistributionList.Any();
        }

        private static void LogSqlException(SqlCommand command, string errorMessage, Exception exception)
        {
            var params_sb = new StringBuilder();

            foreach (SqlParameter param in command.Parameters)
                params_sb.AppendLine($"{param.ParameterName} = {(param.ParameterName.StartsWith("@Password") ? "*****" : param.Value)}");

            Log.Error($"{errorMessage}\nSQL Command: {command.CommandText}\nSQL Params: {params_sb}\nException: {exception}");
        }

        /// <summary>
        /// Inserts distribution-list members in batches of 300, each as one multi-row INSERT.
        /// Example: 650 members run as batches of 300, 300 and 50, with parsed reaching 300, 600
        /// and 650. A failed batch is recorded on the item's exceptions and logged, and the loop
        /// continues with the next batch. The outer loop ends when Skip and Take yield nothing.
        /// </summary>
        private void AddDistributionListMembers(DpsEmail item, int identity)
        {
            int parsed = 0;
            IEnumerable<DistributionListMember> chunk;
            while ((chunk = item.DistributionList.Skip(parsed).Take(300)).Any())
            {
                var parameters = new Dictionary<string, SqlParameter>()
                {
                    {"@InventoryId", new SqlParameter("@InventoryId", System.Data.SqlDbType.Int)}
                };
                parameters["@InventoryId"].Value = identity;

                parsed += chunk.Count();
                var sb = new StringBuilder();
                sb.Append(@"SET NOCOUNT ON;
                INSERT INTO[dbo].[DistributionListMembers]
                (
                    [InventoryId], [AddressType], [ContactAddressType], [EmailAddress], 
                    [EntryId], [EntryIdType], [MemberName]
                )
                VALUES ");
                // i restarts at 1 in each batch, so names repeat across batches but stay unique
                // within one command. A batch of 300 members has 1 + 6 × 300 = 1801 parameters,
                // below SQL Server's 2100-parameter limit per request.
                var i = 0;
                foreach (var member in chunk)
                {
                    i++;
                    string addTypeParam = $"@AddressType{i}";
                    string contactAddTypeParam = $"@ContactAddressType{i}";
                    string addParam = $"@EmailAddress{i}";
                    string entryIdParam = $"@EntryId{i}";
                    string entryIdTypeParam = $"@EntryIdType{i}";
                    string memberNameParam = $"@MemberName{i}";

                    parameters.Add(addTypeParam, new SqlParameter(addTypeParam, System.Data.SqlDbType.VarChar, 50));
                    parameters[addTypeParam].Value = member.AddressType?.SanitizeMetadata() ?? string.Empty;

                    parameters.Add(contactAddTypeParam, new SqlParameter(contactAddTypeParam, System.Data.SqlDbType.TinyInt));
                    parameters[contactAddTypeParam].Value = member.ContactAddressType;

                    parameters.Add(addParam, new SqlParameter(addParam, System.Data.SqlDbType.VarChar, 255));
                    parameters[addParam].Value = member.EmailAddress?.SanitizeMetadata() ?? string.Empty;

                    parameters.Add(entryIdParam, new SqlParameter(entryIdParam, System.Data.SqlDbType.VarChar, 512));
                    parameters[entryIdParam].Value = member.EntryId?.SanitizeMetadata() ?? string.Empty;

                    parameters.Add(entryIdTypeParam, new SqlParameter(entryIdTypeParam, System.Data.SqlDbType.TinyInt));
                    parameters[entryIdTypeParam].Value = member.EntryIdType;

                    parameters.Add(memberNameParam, new SqlParameter(memberNameParam, System.Data.SqlDbType.NVarChar, 4000));
                    parameters[memberNameParam].Value = member.MemberName?.SanitizeMetadata() ?? string.Empty;

                    // Check if not the first iteration in the list (no prepended comma, in that case)
                    if (i > 1)
                    {
                        sb.Append(", ");
                    }
                    // Every row reuses the single @InventoryId parameter, and only the
                    // member-specific values are numbered.
                    sb.Append($"(@InventoryId, {addTypeParam}, {contactAddTypeParam}, {addParam}, {entryIdParam}, {entryIdTypeParam}, {memberNameParam})");
                }
                sb.Append(";");

                using (SqlCommand dlCmd = new SqlCommand(sb.ToString()))
                {
                    try
                    {
                        CopyParameterCollection(parameters, dlCmd);
                        ExecuteNonQuery(dlCmd);
                    }
                    catch (Exception ex)
                    {
                        // This gives the one-based position of the batch's first member. For the
                        // third batch of a 650-member list, parsed is 650 and the batch holds 50,
                        // so the message reports elements 601 to 650.
                        var _indexOfErr = parsed - chunk.Count() + 1;
                        item.Exceptions.Add(new AnalyzerWriterException($"Error writing DistributionListMember data to DistributionListMembers table. List Name: {item.Subject}. Failed while adding list elements {_indexOfErr} to {parsed}.", ex));
                        Log.Error($"Error writing DistributionListMember data to DistributionListMembers table. List Name: {item.Subject}. Failed while adding list elements {_indexOfErr} to {parsed}.\n{ex}");
                    }
                }
            }
        }

        /// <summary>
        /// The file-system properties are written as empty strings and only their revision is
        /// filled, using the same item.Revision as DocRevision. Null document texts become empty
        /// strings after sanitizing. Nullable feature flags become DBNull, while HasImages is
        /// always written.
        /// </summary>
        private void PopulateEdocParameters(DpsDocument item)
        {
            _edocParams["@FsTitle"].Value = string.Empty;
            _edocParams["@FsSubject"].Value = string.Empty;
            _edocParams["@FsCategory"].Value = string.Empty;
            _edocParams["@FsKeyWords"].Value = string.Empty;
            _edocParams["@FsComments"].Value = string.Empty;
            _edocParams["@FsSource"].Value = string.Empty;
            _edocParams["@FsAuthor"].Value = string.Empty;
            _edocParams["@FsRevision"].Value = item.Revision;

            _edocParams["@DocTitle"].Value = item.Title?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocSubject"].Value = item.Subject?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocCategory"].Value = item.Categories?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocKeywords"].Value = item.Keywords?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocComments"].Value = item.Comments?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocOrganization"].Value = item.Company?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocSource"].Value = string.Empty;
            _edocParams["@DocApplicationName"].Value = item.Program?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocTemplate"].Value = item.Template?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocAuthor"].Value = item.Author?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocLastAuthor"].Value = item.LastAuthor?.SanitizeMetadata() ?? string.Empty;
            _edocParams["@DocRevision"].Value = item.Revision;
            _edocParams["@DocCreated"].Value = item.Created.ToSqlDateTime();
            _edocParams["@DocLastMod"].Value = item.LastMod.ToSqlDateTime();
            _edocParams["@DocLastPrint"].Value = item.LastPrint.ToSqlDateTime();
            // DateSource is stored as a TINYINT, so its value is cast to byte.
            _edocParams["@DateSource"].Value = (byte)item.DateSource;

            _edocParams["@DocHasComments"].Value = (object)item.HasComments ?? DBNull.Value;
            _edocParams["@DocHasTrackedChanges"].Value = (object)item.HasTrackedChanges ?? DBNull.Value;
            _edocParams["@DocHasHiddenRowsCols"].Value = (object)item.HasHiddenRowsCols ?? DBNull.Value;
            _edocParams["@DocHasHiddenSheets"].Value = (object)item.HasHiddenSheets ?? DBNull.Value;
            _edocParams["@DocHasHiddenSlides"].Value = (object)item.HasHiddenSlides ?? DBNull.Value;
            _edocParams["@DocHasHiddenText"].Value = (object)item.HasHiddenText ?? DBNull.Value;
            _edocParams["@DocHasSpeakerNotes"].Value = (object)item.HasSpeakerNotes ?? DBNull.Value;
            _edocParams["@DocHasImages"].Value = item.HasImages;
        }

        /// <summary>
        /// Resets every source counter to 0 and then sets the ones this document adds. An insert
        /// counts as analysis yield with its size, while a root finalize counts as analyzed. Items
        /// found inside a mail store, loose email, archive or forensic image count once against
        /// that origin and return early. Only items with none of those origins count by their own
        /// category.
        /// </summary>
        private void PopulateSourceCounterParameters(DpsDocument item, bool isInsert)
        {
            _sharedParameters["@AnalyzedCount"].Value = 0;
            _sharedParameters["@AnalysisYieldCount"].Value = 0;
            _sharedParameters["@AnalysisYieldSize"].Value = 0;
            _sharedParameters["@EmailCount"].Value = 0;
            _sharedParameters["@EmailAttachmentCount"].Value = 0;
            _sharedParameters["@MailStoreCount"].Value = 0;
            _sharedParameters["@ArchiveCount"].Value = 0;
            _sharedParameters["@ArchiveFileCount"].Value = 0;
            _sharedParameters["@ForensicImageCount"].Value = 0;
            _sharedParameters["@ForensicImageFilesCount"].Value = 0;
            _sharedParameters["@NistCount"].Value = 0;
            _sharedParameters["@CustomFileHashCount"].Value = 0;

            if (isInsert)
            {
                _sharedParameters["@AnalysisYieldCount"].Value = 1;
                _sharedParameters["@AnalysisYieldSize"].Value = item.Size;
            }
            else if (item.Depth == 0)
            {
                _sharedParameters["@AnalyzedCount"].Value = 1;
            }

            if (item.FiltersHit.HasFlag(FilterFlags.DeNist))
            {
                _sharedParameters["@NistCount"].Value = 1;
            }
            else if (item.FiltersHit.HasFlag(FilterFlags.CustomFileHash))
            {
                _sharedParameters["@CustomFileHashCount"].Value = 1;
            }

            // Example: a message at depth 1 inside a mail store adds 1 to Emails, while a PDF
            // attached to it at depth 2 adds 1 to EmailAttachments.
            if (item.OriginatorCat.IsMailStore())
            {
                if (item.FileCat.IsEmail() && item.Depth == 1)
                    _sharedParameters["@EmailCount"].Value = 1;
                else
                    _sharedParameters["@EmailAttachmentCount"].Value = 1;
                return;
            }
            else if (item.OriginatorCat.IsLooseEmail())
            {
                _sharedParameters["@EmailAttachmentCount"].Value = 1;
                return;
            }
            else if (item.OriginatorCat.IsArchive())
            {
                _sharedParameters["@ArchiveFileCount"].Value = 1;
                return;
            }
            else if (item.OriginatorCat.IsForensicImage())
            {
                _sharedParameters["@ForensicImageFilesCount"].Value = 1;
                return;
            }
            else if (item.FileCat.IsMailStore())
            {
                // For items with no container origin, the mail-store test is part of the else-if
                // chain. The email, archive and forensic-image tests below are independent, so
                // more than one of them can be set for the same item.
                _sharedParameters["@MailStoreCount"].Value = 1;
            }

            if (item.FileCat.IsEmail())
            {
                _sharedParameters["@EmailCount"].Value = 1;
            }

            if (item.FileCat.IsArchive())
            {
                _sharedParameters["@ArchiveCount"].Value = 1;
            }

            if (item.FileCat.IsForensicImage())
            {
                _sharedParameters["@ForensicImageCount"].Value = 1;
            }
        }

        private void PopulateForensicImageParameters(DpsDocument item)
        {
            _forensicImageParams["@FsCreated"].Value = item.FsCreated.ToSqlDateTime();
            _forensicImageParams["@FsLastMod"].Value = item.FsLastMod.ToSqlDateTime();
            _forensicImageParams["@FsLastAccessed"].Value = item.FsLastAccessed.ToSqlDateTime();
        }

        /// <summary>
        /// Adds the same SqlParameter objects, not copies, to the command. This is why callers must
        /// clear the command's collection before those objects go into another command.
        /// </summary>
        private void CopyParameterCollection(Dictionary<string, SqlParameter> src, SqlCommand dest)
        {
            foreach (var item in src.Values)
            {
                dest.Parameters.Add(item);
            }
        }

        /// <summary>
        /// When deadlock logging is enabled, queries the dynamic management views for the text of
        /// sessions that block others. ExecuteScalar returns only the first row, so at most one
        /// statement is logged. Errors in that query are logged as warnings and swallowed, so the
        /// retry still proceeds. DeadlockEncountered is then invoked with the attempt number.
        /// </summary>
        private void OnDeadlockEncountered(int nextAttempt)
        {
            if (EdaCase.Properties.ExceptionLoggingForSqlDeadlocks)
            {
                try
                {
                    using (var cm = new SqlCommand(@"SELECT DISTINCT
  TheBlockingSQL.text AS [The blocking SQL]
FROM sys.dm_exec_connections AS Conns
  INNER JOIN sys.dm_exec_requests AS BlockedReqs
ON Conns.session_id = BlockedReqs.blocking_session_id
  INNER JOIN sys.dm_os_waiting_tasks AS w
ON BlockedReqs.session_id = w.session_id
  CROSS APPLY sys.dm_exec_sql_text(Conns.most_recent_sql_handle) AS TheBlockingSQL"))
                    {

                        var blockingSql = ExecuteScalar(cm, isRetryable: false);
                        if (blockingSql is not DBNull)
                        {
                            Log.Warning("... Blocking SQL is \n{0}", Convert.ToString(blockingSql));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning("... Exception encountered attempting to retrieve blocking sql: {0}", ex);
                }
            }

            DeadlockEncountered?.Invoke(nextAttempt);
        }

        /// <summary>
        /// The stored conversation id is a fixed-length prefix of ConversationIndex: 22 characters
        /// when the column is short and 44 otherwise. A shorter or null index stores an empty
        /// string rather than a partial prefix. Example: a 30-character index gives its first 22
        /// characters on a short column, and an empty string on a long one.
        /// </summary>
        private string GetConversationId(DpsEmail item)
        {
            // on newer dbs this is 44. On older ones it is 22, and should not contain anything after the initial 22
            int len = 22;
            if (!UseShortConversationId)
            {
                len = 44;
            }

            if (item.ConversationIndex != null && item.ConversationIndex.Length >= len)
            {
                return item.ConversationIndex.Substring(0, len);
            }

            return "";
        }

        #endregion
        #region Prepare methods

        /// <summary>
        /// Builds the parameter dictionaries that need more than a field initializer, and renders
        /// the two SQL templates. The container file type lists are joined with commas into IN
        /// lists, so a list of 3 and 7 renders as IN (3,7).
        /// </summary>
        private void PrepareCommands()
        {
            int length = 100;
            _edocParams = new Dictionary<string, SqlParameter>
            {
                {"@FsTitle", new SqlParameter("@FsTitle", System.Data.SqlDbType.NVarChar, length)},
                {"@FsSubject", new SqlParameter("@FsSubject", System.Data.SqlDbType.NVarChar, length)},
                {"@FsCategory", new SqlParameter("@FsCategory", System.Data.SqlDbType.NVarChar, length)},
                {"@FsKeyWords", new SqlParameter("@FsKeyWords", System.Data.SqlDbType.NVarChar, length)},
                {"@FsComments", new SqlParameter("@FsComments", System.Data.SqlDbType.NVarChar, length)},
                {"@FsSource", new SqlParameter("@FsSource", System.Data.SqlDbType.NVarChar, length)},
                {"@FsAuthor", new SqlParameter("@FsAuthor", System.Data.SqlDbType.NVarChar, length)},
                {"@FsRevision", new SqlParameter("@FsRevision", System.Data.SqlDbType.Int)},
                {"@DocTitle", new SqlParameter("@DocTitle", System.Data.SqlDbType.NVarChar, length)},
                {"@DocSubject", new SqlParameter("@DocSubject", System.Data.SqlDbType.NVarChar, length)},
                {"@DocCategory", new SqlParameter("@DocCategory", System.Data.SqlDbType.NVarChar, length)},
                {"@DocKeywords", new SqlParameter("@DocKeywords", System.Data.SqlDbType.NVarChar, length)},
                {"@DocComments", new SqlParameter("@DocComments", System.Data.SqlDbType.NVarChar, length)},
                {"@DocOrganization", new SqlParameter("@DocOrganization", System.Data.SqlDbType.NVarChar, length)},
                {"@DocSource", new SqlParameter("@DocSource", System.Data.SqlDbType.NVarChar, length)},
                {"@DocApplicationName", new SqlParameter("@DocApplicationName", System.Data.SqlDbType.NVarChar, length)},
                {"@DocTemplate", new SqlParameter("@DocTemplate", System.Data.SqlDbType.NVarChar, length)},
                {"@DocAuthor", new SqlParameter("@DocAuthor", System.Data.SqlDbType.NVarChar, length)},
                {"@DocLastAuthor", new SqlParameter("@DocLastAuthor", System.Data.SqlDbType.NVarChar, length)},
                {"@DocRevision", new SqlParameter("@DocRevision", System.Data.SqlDbType.Int)},
                {"@DocCreated", new SqlParameter("@DocCreated", System.Data.SqlDbType.DateTime)},
                {"@DocLastMod", new SqlParameter("@DocLastMod", System.Data.SqlDbType.DateTime)},
                {"@DocLastPrint", new SqlParameter("@DocLastPrint", System.Data.SqlDbType.DateTime)},
                {"@DateSource", new SqlParameter("@DateSource", System.Data.SqlDbType.TinyInt)},
                {"@DocHasComments", new SqlParameter("@DocHasComments", System.Data.SqlDbType.Bit)},
                {"@DocHasTrackedChanges", new SqlParameter("@DocHasTrackedChanges", System.Data.SqlDbType.Bit)},
                {"@DocHasHiddenRowsCols", new SqlParameter("@DocHasHiddenRowsCols", System.Data.SqlDbType.Bit)},
                {"@DocHasHiddenSheets", new SqlParameter("@DocHasHiddenSheets", System.Data.SqlDbType.Bit)},
                {"@DocHasHiddenText", new SqlParameter("@DocHasHiddenText", System.Data.SqlDbType.Bit){IsNullable=true } },
                {"@DocHasHiddenSlides", new SqlParameter("@DocHasHiddenSlides", System.Data.SqlDbType.Bit)},
                {"@DocHasSpeakerNotes", new SqlParameter("@DocHasSpeakerNotes", System.Data.SqlDbType.Bit)},
                {"@DocHasImages", new SqlParameter("@DocHasImages", System.Data.SqlDbType.Bit)}
            };

            // One set serves both the root finalize and child inserts. Some entries are read by
            // only one of the two templates or by the appended queue and counter statements.
            _sharedParameters = new Dictionary<string, SqlParameter>
            {
                { "@InventoryId", new SqlParameter("@InventoryId", System.Data.SqlDbType.Int) },
                { "@FamilyPid", new SqlParameter("@FamilyPid", System.Data.SqlDbType.Int) },
                { "@ContainerId", new SqlParameter("@ContainerId", System.Data.SqlDbType.Int)},
                { "@ContentPresent", new SqlParameter("@ContentPresent", System.Data.SqlDbType.Bit) },
                { "@IsFinalizer", new SqlParameter("@IsFinalizer", System.Data.SqlDbType.Bit) },
                { "@SourceId", new SqlParameter("@SourceId", System.Data.SqlDbType.Int) },
                { "@MetaType", new SqlParameter("@MetaType", System.Data.SqlDbType.TinyInt) },
                { "@Nist", new SqlParameter("@Nist", System.Data.SqlDbType.Int) },
                { "@CustomFileHash", new SqlParameter("@CustomFileHash", System.Data.SqlDbType.Int) },
                { "@Originator", new SqlParameter("@Originator", System.Data.SqlDbType.Int) },
                { "@ParentCat", new SqlParameter("@ParentCat", System.Data.SqlDbType.Int) },
                { "@FileCat", new SqlParameter("@FileCat", System.Data.SqlDbType.Int) },
                { "@Hash", new SqlParameter("@Hash", System.Data.SqlDbType.Char, 50) },
                { "@Md5Hash", new SqlParameter("@Md5Hash", System.Data.SqlDbType.Char, 32) },
                { "@Sha1Hash", new SqlParameter("@Sha1Hash", System.Data.SqlDbType.Char, 40) },
                { "@Encrypted", new SqlParameter("@Encrypted", System.Data.SqlDbType.Bit) },
                { "@Decrypted", new SqlParameter("@Decrypted", System.Data.SqlDbType.Bit) },
                { "@Password", new SqlParameter("@Password", System.Data.SqlDbType.NVarChar, 100) },
                { "@FileType", new SqlParameter("@FileType", System.Data.SqlDbType.Int) },
                { "@MimeType", new SqlParameter("@MimeType", System.Data.SqlDbType.VarChar, 60) },
                { "@FileTypeDesc", new SqlParameter("@FileTypeDesc", System.Data.SqlDbType.VarChar, 60) },
                { "@Platform", new SqlParameter("@Platform", System.Data.SqlDbType.BigInt) },
                { "@ContentType", new SqlParameter("@ContentType", System.Data.SqlDbType.BigInt) },
                { "@StorageMethod", new SqlParameter("@StorageMethod", System.Data.SqlDbType.BigInt) },
                { "@Filename", new SqlParameter("@Filename", System.Data.SqlDbType.NVarChar, 200) },
                { "@DocExt", new SqlParameter("@DocExt", System.Data.SqlDbType.NVarChar, 255){IsNullable=true} },
                { "@IsSuspectExt", new SqlParameter("@IsSuspectExt", System.Data.SqlDbType.Bit){IsNullable=true} },
                { "@RootCompositeUri", new SqlParameter("@RootCompositeUri", System.Data.SqlDbType.NVarChar, -1) },
                { "@DigestStatus", new SqlParameter("@DigestStatus", System.Data.SqlDbType.TinyInt) },
                { "@IdentStatus", new SqlParameter("@IdentStatus", System.Data.SqlDbType.TinyInt) },
                { "@ListingStatus", new SqlParameter("@ListingStatus", System.Data.SqlDbType.TinyInt) },
                { "@MetaStatus", new SqlParameter("@MetaStatus", System.Data.SqlDbType.TinyInt) },
                { "@NistStatus", new SqlParameter("@NistStatus", System.Data.SqlDbType.TinyInt) },
                { "@ContentStatus", new SqlParameter("@ContentStatus", System.Data.SqlDbType.TinyInt) },
                { "@HasChildren", new SqlParameter("@HasChildren", System.Data.SqlDbType.Bit) },
                { "@AnalyzedCount", new SqlParameter("@AnalyzedCount", System.Data.SqlDbType.Int) },
                { "@AnalysisYieldCount", new SqlParameter("@AnalysisYieldCount", System.Data.SqlDbType.Int) },
                { "@AnalysisYieldSize", new SqlParameter("@AnalysisYieldSize", System.Data.SqlDbType.BigInt) },
                { "@MailStoreCount", new SqlParameter("@MailStoreCount", System.Data.SqlDbType.Int) },
                { "@ArchiveCount", new SqlParameter("@ArchiveCount", System.Data.SqlDbType.Int) },
                { "@EmailCount", new SqlParameter("@EmailCount", System.Data.SqlDbType.Int) },
                { "@EmailAttachmentCount", new SqlParameter("@EmailAttachmentCount", System.Data.SqlDbType.Int) },
                { "@ArchiveFileCount", new SqlParameter("@ArchiveFileCount", System.Data.SqlDbType.Int) },
                { "@ForensicImageCount", new SqlParameter("@ForensicImageCount", System.Data.SqlDbType.Int) },
                { "@ForensicImageFilesCount", new SqlParameter("@ForensicImageFilesCount", System.Data.SqlDbType.Int) },
                { "@NistCount", new SqlParameter("@NistCount", System.Data.SqlDbType.Int) },
                { "@CustomFileHashCount", new SqlParameter("@CustomFileHashCount", System.Data.SqlDbType.Int) },
                { "@MinDate", new SqlParameter("@MinDate", System.Data.SqlDbType.SmallDateTime) },
                { "@MaxDate", new SqlParameter("@MaxDate", System.Data.SqlDbType.SmallDateTime) },
                { "@IsExportable", new SqlParameter("@IsExportable", System.Data.SqlDbType.Bit) },
                { "@IsCompound", new SqlParameter("@IsCompound", System.Data.SqlDbType.Bit) },
                { "@IsCompoundChild", new SqlParameter("@IsCompoundChild", System.Data.SqlDbType.Bit) },
                { "@EmailHashVersion", new SqlParameter("@EmailHashVersion", System.Data.SqlDbType.Int) },
                { "@AnalysisCompleted", new SqlParameter("@AnalysisCompleted", System.Data.SqlDbType.Bit) },
                { "@AnalyzerQueueId", new SqlParameter("@AnalyzerQueueId", System.Data.SqlDbType.Int) },
                { "@ProcSessId", new SqlParameter("@ProcSessId", System.Data.SqlDbType.Int) },
                { "@ExtractedNativeFilePath", new SqlParameter("@ExtractedNativeFilePath", System.Data.SqlDbType.NVarChar, 255){IsNullable=true} }
            };
            // These columns exist only on a child insert, which is why the root update adds just
            // two of them.
            _listingParams = new Dictionary<string, SqlParameter>
            {
                {"@CustodianId", new SqlParameter("@CustodianId", System.Data.SqlDbType.Int)},
                {"@DirectoryId", new SqlParameter("@DirectoryId", System.Data.SqlDbType.Int)},
                {"@Uuid", new SqlParameter("@Uuid", System.Data.SqlDbType.Char, 38)},
                {"@CompositeName", new SqlParameter("@CompositeName", System.Data.SqlDbType.NVarChar, -1)},
                {"@CompositeUri", new SqlParameter("@CompositeUri", System.Data.SqlDbType.NVarChar, -1)},
                {"@Size", new SqlParameter("@Size", System.Data.SqlDbType.BigInt)},
                {"@CompressedSize", new SqlParameter("@CompressedSize", System.Data.SqlDbType.BigInt)},
                {"@InventoryPid", new SqlParameter("@InventoryPid", System.Data.SqlDbType.Int)},
                {"@MailStoreId", new SqlParameter("@MailStoreId", System.Data.SqlDbType.Int)},
                {"@Pid", new SqlParameter("@Pid", System.Data.SqlDbType.Int)},
                {"@Lvl", new SqlParameter("@Lvl", System.Data.SqlDbType.Int)},
                {"@EmbedOffset", new SqlParameter("@EmbedOffset", System.Data.SqlDbType.Int)}
            };

            string containerFileTypes = string.Join(",", IXVARO.Eda.Util.Dps.ContainerFileTypes);
            string nonArchiveContainerFileTypes = string.Join(",", IXVARO.Eda.Util.Dps.NonArchiveContainerFileTypes);

            // Updates the root row from the shared parameters. IsFilterable is 0 for container
            // file types, 1 when there is no family, 0 when the row is not its family head, and 1
            // otherwise. Non-container roots get a DedupeSession row: if the INSERT raises an
            // error, the CATCH stamps the session on an existing row whose ProcSessId is 0.
            // Non-archive types get an InventoryItemFilters row in the same way, with @@ROWCOUNT
            // deciding the update.
            FinalizeRoot_Sql = $@"
UPDATE [dbo].[InventoryItems] SET   
    [Nist]=@Nist, [CustomFileHash]=@CustomFileHash, 
    [MetaType]=@MetaType, [Originator]=@Originator, [FileCat]=@FileCat,
    [CompositeUri]=@RootCompositeUri, [IdentStatus]=@IdentStatus, [MetaStatus]=@MetaStatus, 
    [DigestStatus]=@DigestStatus, [ListingStatus]=@ListingStatus, [ContentStatus]=@ContentStatus, 
    [NistStatus]=@NistStatus, [ContentPresent]=@ContentPresent,
    [ContentType]=@ContentType, [StorageMethod]=@StorageMethod, [Encrypted]=@Encrypted, [Decrypted]=@Decrypted,[Password]=@Password,
    [Hash]=@Hash, [Md5Hash]=@Md5Hash, [Sha1Hash]=@Sha1Hash, [FileType]=@FileType, [FileTypeDesc]=@FileTypeDesc, 
    [MimeType]=@MimeType, [Platform]=@Platform, [DateFilterLowerBound]=@MinDate, [DateFilterUpperBound]=@MaxDate,
    [IsExportable]=@IsExportable, [IsCompound]=@IsCompound, [IsCompoundChild]=@IsCompoundChild, [ExtractedNativeFilePath]=@ExtractedNativeFilePath,
    [HasChildren]=@HasChildren, [Filename]=@Filename, [CompositeName]=@CompositeName, [Size]=@Size, [DocExt]=@DocExt, [IsSuspectExt]=@IsSuspectExt,
    [IsFilterable]=(CASE WHEN @FileType IN ({containerFileTypes}) THEN 0 WHEN @FamilyPid=0 THEN 1 WHEN [Id] <> @FamilyPid THEN 0 ELSE 1 END)
WHERE [Id]=@InventoryId;

IF NOT @FileType IN ({nonArchiveContainerFileTypes})
BEGIN TRY
    INSERT INTO [dbo].[DedupeSession] ([FamilyPid], [ProcSessId]) VALUES (CASE WHEN @FamilyPid=0 THEN @InventoryId ELSE @FamilyPid END, @ProcSessId)
END TRY
BEGIN CATCH
    UPDATE [dbo].[DedupeSession] SET [ProcSessId]=@ProcSessId WHERE [FamilyPid]=(CASE WHEN @FamilyPid=0 THEN @InventoryId ELSE @FamilyPid END) AND [ProcSessId]=0
END CATCH;

IF NOT @FileType IN ({containerFileTypes})
BEGIN
    INSERT INTO [dbo].[InventoryItemFilters] ([FamilyPid], [ProcSessId]) VALUES (CASE WHEN @FamilyPid=0 THEN @InventoryId ELSE @FamilyPid END, @ProcSessId)
    IF @@ROWCOUNT = 0
    BEGIN
        UPDATE [dbo].[InventoryItemFilters] SET [ProcSessId]=@ProcSessId WHERE [FamilyPid]=(CASE WHEN @FamilyPid=0 THEN @InventoryId ELSE @FamilyPid END) AND [ProcSessId]=0
    END
END
";
            // Inserts a child row, captures its identity and then fills the derived columns. A
            // top-level row (Pid 0) with id 57 gets DocUri "name:offset" and Hid "/57/", since
            // GetRoot().ToString() is "/". A child gets the parent's DocUri plus "?name:offset",
            // which stays NULL when the parent's DocUri is one character or shorter, and the
            // parent's Hid plus its offset, e.g. "/57/3/". With no family, the row becomes its own
            // family head through SET @FamilyPid, and only family heads get a filters row.
            InsertExpandedItem_Sql = $@"
INSERT INTO [dbo].[InventoryItems]
(
    [Analyzed], [Nist], [CustomFileHash], [MetaType], [SourceId], [CustodianId], [DirectoryId],
    [Originator], [ParentCat], [FileCat], [Filename], [CompositeName], [CompositeUri], [CompressedSize], [Size], 
    [Uuid], [MailStoreId], [ContainerId], [InventoryPid],[FamilyPid], [Pid], [Lvl], [EmbedOffset], 
    [IdentStatus], [MetaStatus], [DigestStatus], [ListingStatus], [ContentStatus], [NistStatus], 
    [ContentPresent],[Encrypted], [Decrypted], [Password], [Hash], [Md5Hash], [Sha1Hash],  
    [FileType], [FileTypeDesc], [MimeType], [Platform], [ContentType], [StorageMethod], [DocExt], [IsSuspectExt],
    [DateFilterLowerBound], [DateFilterUpperBound],[IsExportable],[IsCompound],[IsCompoundChild], [ExtractedNativeFilePath],
    [Hid], [FamilyCount], [FamilySize]
)
VALUES
(
    @AnalysisCompleted, @Nist, @CustomFileHash, @MetaType, @SourceId, @CustodianId, @DirectoryId,
    @Originator, @ParentCat, @FileCat, @Filename, @CompositeName, @CompositeUri, @CompressedSize, @Size, 
    @Uuid, @MailStoreId, @ContainerId, @InventoryPid, @FamilyPid, @Pid, @Lvl, @EmbedOffset, 
    @IdentStatus, @MetaStatus, @DigestStatus, @ListingStatus, @ContentStatus, @NistStatus, 
    @ContentPresent, @Encrypted, @Decrypted, @Password, @Hash, @Md5Hash, @Sha1Hash, 
    @FileType, @FileTypeDesc, @MimeType, @Platform, @ContentType, @StorageMethod, @DocExt, @IsSuspectExt,
    @MinDate, @MaxDate,@IsExportable,@IsCompound,@IsCompoundChild,@ExtractedNativeFilePath,
    hierarchyid::GetRoot(), 0, 0
);
SET @InventoryId = SCOPE_IDENTITY();
IF @Pid = 0 
    UPDATE [dbo].[InventoryItems] 
    SET [DocUri]=CAST(CONCAT([Filename], ':', CONVERT(VARCHAR(10), [EmbedOffset])) as VARCHAR(MAX)),
        [Hid]=CAST(hierarchyid::GetRoot().ToString() + CAST(@InventoryId AS varchar(20)) + '/' AS hierarchyid)
    WHERE [Id]=@InventoryId;
ELSE
    UPDATE II
    SET II.[DocUri] = CASE WHEN LEN(PI.[DocUri]) > 1 THEN CAST(CONCAT(PI.[DocUri], '?', II.[Filename], ':', CONVERT(VARCHAR(10), II.[EmbedOffset])) as VARCHAR(MAX)) END,
        II.[Hid]=CAST(PI.[Hid].ToString() + CAST(II.[EmbedOffset] AS varchar(20)) + '/' AS hierarchyid)
    FROM [dbo].[InventoryItems] II
        JOIN [dbo].[InventoryItems] PI ON II.Pid = PI.Id
    WHERE II.[Id]=@InventoryId;

IF @FamilyPid=0 
BEGIN 
    UPDATE [dbo].[InventoryItems] SET [FamilyPid]=@InventoryId, @FamilyPid=@InventoryId, [IsFilterable]=(CASE WHEN [FileType] IN ({containerFileTypes}) THEN 0 ELSE 1 END) WHERE [Id]=@InventoryId
    IF NOT @FileType IN ({nonArchiveContainerFileTypes})
    BEGIN TRY
        INSERT INTO [dbo].[DedupeSession] ([FamilyPid], [ProcSessId]) VALUES (@FamilyPid, @ProcSessId)
    END TRY
    BEGIN CATCH
        UPDATE [dbo].[DedupeSession] SET [ProcSessId]=@ProcSessId WHERE [FamilyPid]=@FamilyPid AND [ProcSessId]=0
    END CATCH;
END
ELSE 
BEGIN 
    UPDATE [dbo].[InventoryItems] SET [IsFilterable]=(CASE WHEN [Id] <> @FamilyPid THEN 0 WHEN [FileType] IN ({containerFileTypes}) THEN 0 ELSE 1 END) WHERE [Id]=@InventoryId 
END;

IF @InventoryId = @FamilyPid
BEGIN
    INSERT INTO [dbo].[InventoryItemFilters] ([FamilyPid], [ProcSessId]) VALUES (CASE WHEN @FamilyPid=0 THEN @InventoryId ELSE @FamilyPid END, @ProcSessId)
    IF @@ROWCOUNT = 0
    BEGIN
        UPDATE [dbo].[InventoryItemFilters] SET [ProcSessId]=@ProcSessId WHERE [FamilyPid]=@FamilyPid AND [ProcSessId]=0
    END
END
";
        }

        #endregion

        /// <summary>
        /// Caches the schema lookup so the information_schema query runs at most once per writer
        /// instance. The field is null until first use.
        /// </summary>
        private bool? _useShortConversationId;
        private bool UseShortConversationId
        {
            get
            {
                if (!_useShortConversationId.HasValue)
                {
                    var sql = "SELECT TOP 1 character_maximum_length  FROM information_schema.columns WHERE table_schema='dbo' AND table_name = 'Emails' AND column_name='ConversationId'";
                    var result = ExecuteScalar(sql);
                    int length = EdaDbUtil.ScalarToInt(result);
                    // Example: a ConversationId column 22 characters long gives 22 < 44, so the
                    // short form is used. A 44-character column uses the long form.
                    _useShortConversationId = length < 44;
                }
                return _useShortConversationId.Value;
            }
        }
    }
}
