/*
 * Builds SQL Server query text for reading items that belong to an export. GenerateSelect
 * assembles one SELECT over inventory items joined to their export rows, and the reader mode
 * decides which extra columns and joins are added. GenerateCustomPropsSelect returns a fixed query
 * for one item's custom properties. Both methods only return text; the caller binds @exportId,
 * @ids and @InventoryId and runs the query. The only shared state is the constant list of
 * exception types, which limits which exception message can fill ErrorMessage.
 */
using System.Collections.Generic;
using System.Text;

namespace IXVARO.Eda.Processes.Export
{
  using System;
  using System.Linq;

  public static class ExportSelectGenerator  
    {
      /// <summary>
      /// Exception types whose message may fill the ErrorMessage column. Each name is pasted
      /// between single quotes into an IN list, so a name containing a quote would end the SQL
      /// string literal early.
      /// </summary>
      static readonly string[] IncludedExceptionTypes = {
            "EncryptedFile",
            "StoreOpenFailure",
            "EmailOpenFailure",
            "ArchiveOpenFailure",
            "Inventory",
            "Hash",
            "EDLCompatibility",
            "Identification",
            "LanguageRecognition",
            "List",
            "Meta",
            "ContentExtraction",
            "Filtering",
            "ForensicImageOpenFailure",
            "CannotOcr",
            "OcrFailed",
            "Ocring",
           };

        public static string GenerateCustomPropsSelect()
        {
          return @"SELECT [ID]
              ,[InventoryId]
              ,[FieldName]
              ,[FieldValue]
            FROM [dbo].[CustomProps] WHERE InventoryId=@InventoryId";
        }
        

      /// <summary>
      /// Columns are appended in a fixed order, one per line, each ending in a comma; the final
      /// comma is stripped before FROM. Columns that read from doc, contact, journal, task or dlist
      /// appear only in the modes whose joins add those aliases, so a column block and its join
      /// must change together. includeText has an effect only in Export mode.
      /// </summary>
      public static string GenerateSelect(ReaderModes mode, bool includeText)
      {
        var query = new StringBuilder();
        query.AppendLine("SELECT");
        // Every column below is relative to [ii], the inventory item, which supplies one result
        // row; the other tables are joined onto it.
        query.AppendLine("[ii].[Id] AS [EdaId],");
        query.AppendLine("[ii].[GUID],");
        query.AppendLine("[ii].[InventoryPid],");
        query.AppendLine("[ii].[FamilyPid],");
        query.AppendLine("[ii].[Pid],");
        query.AppendLine("[ii].[Lvl] AS [Level],");
        query.AppendLine("[ii].[FileCat],");
        query.AppendLine("[ii].[ParentCat],");
        query.AppendLine("[ii].[Originator],");
        query.AppendLine("[ii].[CustodianId],");
        query.AppendLine("[ii].[DirectoryId],");
        query.AppendLine("[ii].[SourceId],");
        query.AppendLine("[ii].[ContainerId],");
        query.AppendLine("[ii].[MailStoreId],");
        query.AppendLine("[ii].[CompositeName],");
        query.AppendLine("[ii].[Encrypted],");
        query.AppendLine("[ii].[Decrypted],");
        query.AppendLine("[ii].[Password],");
        // Hash values are trimmed of leading and trailing spaces before they are returned.
        query.AppendLine("LTRIM(RTRIM([ii].[Hash])) AS [Hash],");
        query.AppendLine("LTRIM(RTRIM([ii].[Md5Hash])) AS [Md5Hash],");
        query.AppendLine("LTRIM(RTRIM([ii].[Sha1Hash])) AS [Sha1Hash],");
        query.AppendLine("[ii].[Size],");
        query.AppendLine("[ii].[FileType],");
        query.AppendLine("[ii].[FileTypeDesc] AS [FileDescription],");
        query.AppendLine("[ii].[DocExt] AS [FileExtension],");
        query.AppendLine("[ii].[IsSuspectExt],");
        query.AppendLine("LTRIM(RTRIM([ii].[Uuid])) AS [Uid],");
        query.AppendLine("[ii].[Created] AS [Imported],");
        query.AppendLine("[ii].[ReviewPriorityId] AS [BrainspaceId],");
        query.AppendLine("[ii].[CompositeUri] AS [FileUri],");
        // Only a direct export also reads the export row's own file URI, next to the inventory
        // item's URI.
        if (mode == ReaderModes.IxvaroDirectExport)
        {
          query.AppendLine("[ex].[FileUri] AS [IxvaroFileUri],");
        }
        query.AppendLine("[ii].[Filename] AS [FileName],");
        query.AppendLine("[ii].[HasChildren] AS [HasAttachments],");
        query.AppendLine("[ii].[Duplicate] AS [IsDuplicate],");
        query.AppendLine("[ii].[Nist] AS [IsNist],");
        query.AppendLine("[ii].[DateFilterLowerBound],");
        query.AppendLine("[ii].[DateFilterUpperBound],");
        query.AppendLine("[ii].[IxvaroParentDupId],");
	    query.AppendLine("[ii].[ExtractedNativeFilePath],");
        // LoadFiles and IxvaroDirectExport also get MIME type, compound flags and parent, source
        // and family GUIDs. The GUIDs come from three self-joins on InventoryItems that are added
        // in every mode and give NULL when the referenced id has no row.
        if (mode == ReaderModes.LoadFiles || mode == ReaderModes.IxvaroDirectExport)
        {
          query.AppendLine("[ii].[FileTypeDesc] AS [FileDescription],");
          query.AppendLine("[ii].[MimeType],");
          query.AppendLine("COALESCE([ii].[IsCompound],0) AS [IsCompound],");
          query.AppendLine("COALESCE([ii].[IsCompoundChild],0) AS [IsCompoundChild],");
          query.AppendLine("LTRIM(RTRIM([ii].[Md5Hash])),");
          query.AppendLine("LTRIM(RTRIM([ii].[Sha1Hash])),");
          query.AppendLine("[ii].[FsLastAccessed] AS [DateAccessed],");
          query.AppendLine("[pidii].[GUID] AS [ParentDocumentGuid],");
          query.AppendLine("[invpidii].[GUID] AS [SourceDocumentGuid],");
          query.AppendLine("[fampidii].[GUID] AS [FamilyParentDocumentGuid],");
        }
        // Export row columns. The COALESCE defaults turn a missing value into 0 or an empty
        // string, so readers of these columns do not receive NULL.
        query.AppendLine("[ex].[ExportNumber],");
        query.AppendLine("[ex].[ExportPath] AS [TargetExportDirectory],");
        query.AppendLine("[ex].[ExportNativeFileTitle],");
        query.AppendLine("COALESCE([ex].[NativeFileSize],0) AS [ExportNativeFileSize],");
        query.AppendLine("[ex].[ExportTextFileTitle],");
        query.AppendLine("COALESCE([ex].[ExportLocationId],0) AS [ExportLocationId],");
        query.AppendLine("COALESCE([ex].[ForceOverwrite],0) AS [ForceOverwrite],");
        query.AppendLine("COALESCE([ex].[Ordinal],0) AS [Ordinal],");
        query.AppendLine("COALESCE([ex].[DupData],'') AS [DupData],");
        if (mode == ReaderModes.LoadFiles || mode == ReaderModes.IxvaroDirectExport)
        {
          query.AppendLine("COALESCE([ex].[SourceFile],'') AS [SourceFile],");
          query.AppendLine("COALESCE([ex].[AttachData],'') AS [AttachData],");
          query.AppendLine("COALESCE([ex].[LangData],'') AS [Languages],");
          query.AppendLine("COALESCE([ex].[TextHash],'') AS [TextHash],");
        }
        // Content columns come from a left join, so an item without a ContentItems row gets '' for
        // size and source and 0 for TextIsFile.
        query.AppendLine("COALESCE([txt].[ContentSize],'') AS [TextSize],");
        query.AppendLine("COALESCE([txt].[Source],'') AS [TextSource],");
        query.AppendLine("COALESCE([txt].[FileStorage],0) AS [TextIsFile],");

        // Full text and its headers are selected only in Export mode with includeText set. Both
        // operands are bool, so & evaluates both sides but gives the same result as &&.
        if (mode == ReaderModes.Export & includeText)
        {
          query.AppendLine("COALESCE([txt].[Headers],'') AS [ContentHeaders],");
          query.AppendLine("COALESCE([txt].[Content],'') AS [Text],");
    
        }
        // Several email columns fall back to communication-item values, then to ''. Sent stays
        // NULL when neither source has a date.
        query.AppendLine("RTRIM(COALESCE([eml].[EmailClient],'')) AS [EmailClient],");
        query.AppendLine("COALESCE([eml].[Subject],'') AS [EmailSubject],");
        query.AppendLine("COALESCE([eml].[Sent],[comm].[DateSent]) AS [Sent],");
        query.AppendLine("[eml].[Received] AS [Received],");
        query.AppendLine("COALESCE([eml].[From],[comm].[From],'') AS [From],");
        query.AppendLine("COALESCE([eml].[Domain],'') AS [FromDomain],");
        query.AppendLine("COALESCE([eml].[Attach],'') AS [Attach],");
        query.AppendLine("COALESCE([eml].[EntryId],[comm].[EntryId],'') AS [EntryId],");
        query.AppendLine("COALESCE([eml].[ConversationTopic],'') AS [ConversationTopic],");
        query.AppendLine("COALESCE([eml].[ConversationIndex],'') AS [ConversationIndex],");
        query.AppendLine("COALESCE([eml].[ConversationId],'') AS [ConversationId],");
        query.AppendLine("COALESCE([eml].[InReplyToID],'') AS [InReplyToID],");
        query.AppendLine("COALESCE([eml].[IntMsgId],'') AS [IntMsgId],");
        query.AppendLine("COALESCE([eml].[MsgClass],'') AS [MsgClass],");
        query.AppendLine("COALESCE([eml].[Headers],'') AS [Headers],");
        query.AppendLine("[appt].[AppointmentStart] AS [AppointmentStart],");
        query.AppendLine("[appt].[AppointmentEnd] AS [AppointmentEnd],");
        // In Export mode, To, CC and BCC come from the email or communication row. In the other
        // modes, an appointment's Required, Optional and Resources lists take precedence. For
        // example, an appointment with Required set reports that list as To even when its email
        // row also has a To value.
        query.AppendLine(mode == ReaderModes.Export
              ? "COALESCE([eml].[To],[comm].[To],'') AS [To],"
              : "COALESCE([appt].[Required],[eml].[To],[comm].[To],'') AS [To],");
        query.AppendLine(mode == ReaderModes.Export
              ? "COALESCE([eml].[CC],'') AS [CC],"
              : "COALESCE([appt].[Optional],[eml].[CC],'') AS [CC],");
        query.AppendLine(mode == ReaderModes.Export
              ? "COALESCE([eml].[BCC],'') AS [BCC],"
              : "COALESCE([appt].[Resources],[eml].[BCC],'') AS [BCC],");
        query.AppendLine("COALESCE([eml].[Importance],'') AS [ImportanceValue],");
        query.AppendLine("COALESCE([eml].[Sensitivity],'') AS [SensitivityValue],");
        query.AppendLine("COALESCE([eml].[UnRead],0) AS [UnRead],");
        query.AppendLine("COALESCE([eml].[UnSent],0) AS [UnSent],");
        query.AppendLine("COALESCE([eml].[IconIndex],'') AS [IconIndex],");
        query.AppendLine("COALESCE([eml].[CodePage],'') AS [CodePage],");
        query.AppendLine("COALESCE([appt].[Organizer],'') AS [Organizer],");
        query.AppendLine("COALESCE([appt].[Location],'') AS [Location],");
        query.AppendLine("COALESCE([appt].[Required],'') AS [Required],");
        query.AppendLine("COALESCE([appt].[Optional],'') AS [Optional],");
        query.AppendLine("COALESCE([eml].[ReadReceipt],'') AS [ReadReceipt],");
        query.AppendLine("COALESCE([eml].[DelivReceipt],'') AS [DelivReceipt],");


        // Flag, appointment, contact, journal, task and distribution list fields are loaded only
        // in LoadFiles mode.
        if (mode == ReaderModes.LoadFiles)
        {
          query.AppendLine("COALESCE([eml].[IsPrivate],0) AS [IsPrivate],");
          query.AppendLine("COALESCE([eml].[FlagIcon],0) AS [FlagIcon],");
          query.AppendLine("COALESCE([eml].[FlagStatus],'') AS [FlagStatus],");
          query.AppendLine("[eml].[FlagDueBy] AS [FlagDueBy],");
          query.AppendLine("COALESCE([eml].[Label],0) AS [Label],");
          query.AppendLine("COALESCE([eml].[SubjectPrefix],'') AS [SubjectPrefix],");
          query.AppendLine("COALESCE([appt].[IsAllDayEvent],0) AS [IsAllDayEvent],");
          query.AppendLine("COALESCE([appt].[IsRecurring],0) AS [IsRecurring],");
          query.AppendLine("COALESCE([appt].[RecurrenceType],'') AS [RecurrenceType],");
          query.AppendLine("COALESCE([appt].[RecurrencePattern],'') AS [RecurrencePattern],");
          query.AppendLine("COALESCE([appt].[MeetingStatus],'') AS [MeetingStatus],");
          query.AppendLine("COALESCE([appt].[Resources],'') AS [Resources],");
          query.AppendLine("COALESCE([appt].[AppointmentType],'') AS [AppointmentType],");
          query.AppendLine("COALESCE([contact].[DisplayName],'') AS [DisplayName],");
          query.AppendLine("COALESCE([contact].[BusinessAddress],'') AS [BusinessAddress],");
          query.AppendLine("COALESCE([contact].[BusinessPhone],'') AS [BusinessPhone],");
          query.AppendLine("COALESCE([contact].[BusinessPhone2],'') AS [BusinessPhone2],");
          query.AppendLine("COALESCE([contact].[Company],'') AS [Company],");
          query.AppendLine("COALESCE([contact].[HomeAddress],'') AS [HomeAddress],");
          query.AppendLine("COALESCE([contact].[CellularPhone],'') AS [CellularPhone],");
          query.AppendLine("COALESCE([contact].[GovernmentId],'') AS [GovernmentId],");
          query.AppendLine("COALESCE([contact].[DepartmentName],'') AS [DepartmentName],");
          query.AppendLine("COALESCE([contact].[ManagerName],'') AS [ManagerName],");
          query.AppendLine("COALESCE([contact].[ContactEmail],'') AS [ContactEmail],");
          query.AppendLine("COALESCE([contact].[ContactEmail2],'') AS [ContactEmail2],");
          query.AppendLine("COALESCE([journal].[JournalType],'') AS [JournalType],");
          query.AppendLine("COALESCE([journal].[JournalTypeDescription],'') AS [JournalTypeDescription],");
          query.AppendLine("COALESCE([task].[Delegator],'') AS [Delegator],");
          query.AppendLine("COALESCE([task].[Owner],'') AS [Owner],");
          query.AppendLine("COALESCE([task].[Status],'') AS [TaskStatus],");
          // Concatenates every member of the list as '; Name <email>' using FOR XML PATH(''). It
          // reads the result back with TYPE and value() so < and > are not XML-escaped, and STUFF
          // then removes the first two characters. For members A <a@x> and B <b@x>, the inner text
          // is '; A <a@x>; B <b@x>', which becomes 'A <a@x>; B <b@x>'. Items that are not lists
          // have no dlist row, so the subquery is NULL and COALESCE gives ''.
          query.AppendLine(@"COALESCE(STUFF((SELECT '; ' + dlm.MemberName + ' <' + dlm.EmailAddress + '>'
                                        FROM DistributionListMembers dlm
                                        WHERE dlm.InventoryId = dlist.InventoryId
                                        FOR XML PATH(''),TYPE).value('text()[1]','nvarchar(max)'), 1, 2, '')
                                        , '') AS DistributionListMembers,");
        }
        // Document metadata from Edocuments, which is joined only in these two modes. Subject and
        // Application fall back to communication-item values.
        if (mode == ReaderModes.LoadFiles || mode == ReaderModes.IxvaroDirectExport)
        {
          query.AppendLine("COALESCE([eml].[Categories],[doc].[DocCategory],'') AS [Categories],");
          query.AppendLine("COALESCE([eml].[Keywords],[doc].[DocKeywords],'') AS [KeyWords],");
          query.AppendLine("COALESCE([doc].[DocTitle],'') AS [Title],");
          query.AppendLine("COALESCE([doc].[DocSubject],[comm].[Subject],'') AS [Subject],");
          query.AppendLine("COALESCE([doc].[DocComments],'') AS [Comments],");
          query.AppendLine("COALESCE([doc].[DocOrganization],'') AS [Organization],");
          query.AppendLine("COALESCE([doc].[DocSource],''),");
          query.AppendLine("COALESCE([doc].[DocApplicationName],[comm].[Application],'') AS [Application],");
          query.AppendLine("COALESCE([doc].[DocTemplate],'') AS [Template],");
          query.AppendLine("COALESCE([doc].[DocAuthor],'') AS [Author],");
          query.AppendLine("COALESCE([doc].[DocLastAuthor],'') AS [LastAuthor],");
          query.AppendLine("COALESCE([doc].[DocRevision],'') AS [Revision],");
          query.AppendLine("[doc].[DocCreated] AS [Created],");
          query.AppendLine("[doc].[DocLastMod] AS [LastMod],");
          query.AppendLine("[doc].[DocLastPrint] AS [LastPrint],");
          query.AppendLine("[doc].[DateSource] AS [DateSource],");

          query.AppendLine("COALESCE([doc].[DocHasComments],0) AS [HasComments],");
          query.AppendLine("COALESCE([doc].[DocHasTrackedChanges],0) AS [HasTrackedChanges],");
          query.AppendLine("COALESCE([doc].[DocHasHiddenRowsCols],0) AS [HasHiddenRowsCols],");
          query.AppendLine("COALESCE([doc].[DocHasHiddenSheets],0) AS [HasHiddenSheets],");
          query.AppendLine("COALESCE([doc].[DocHasHiddenText],0) AS [HasHiddenText],");
          query.AppendLine("COALESCE([doc].[DocHasHiddenSlides],0) AS [HasHiddenSlides],");
          query.AppendLine("COALESCE([doc].[DocHasSpeakerNotes],0) AS [HasSpeakerNotes],");
        }

        // Communication and source columns are added in every mode; SourcePhoneNumbers comes from
        // the item's source row.
        query.AppendLine("COALESCE([comm].[CommunicationType],0) AS [CommunicationType],");
        query.AppendLine("COALESCE([comm].[Imei],'') AS [Imei],");
        query.AppendLine("COALESCE([comm].[DailyThreadId],'') AS [DailyThreadId],");
        query.AppendLine("COALESCE([comm].[MasterThreadId],'') AS [MasterThreadId],");                
        query.AppendLine("COALESCE([comm].[ContactFrom],'') AS [ContactFrom],");
        query.AppendLine("COALESCE([comm].[ContactTo],'') AS [ContactTo],");
        query.AppendLine("COALESCE([comm].[CallDuration],'') AS [CallDuration],");
        query.AppendLine("COALESCE([comm].[Status],'') AS [CommunicationStatus],");
        query.AppendLine("COALESCE([comm].[Deleted],0) AS [MsgDeleted],");
        query.AppendLine("COALESCE([src].[UfdrPhoneNumbers],'') AS [SourcePhoneNumbers],");
        // An export error for this export wins over an item exception. Each side is at most one
        // row because of the TOP 1 joins below, and the result is NULL when neither exists. This
        // is always the last column line, so it still ends with a comma.
        query.AppendLine("ISNULL([err].[Message], [exception].[Message]) AS [ErrorMessage],");



        // Removes the trailing comma of the select list. Trimming newline characters first, then
        // commas, then restoring one line break turns '...AS [ErrorMessage],\r\n' into '...AS
        // [ErrorMessage]\r\n', so FROM follows a valid list.
        if (query.ToString().EndsWith("," + Environment.NewLine))
        {
          query =
            new StringBuilder(query.ToString().TrimEnd(Environment.NewLine.ToCharArray()).TrimEnd(new[] { ',' }));
          query.AppendLine();
        }
        // The inner join keeps only inventory items that have an ExportItems row. All other joins
        // are left joins, so a missing detail row gives NULLs, which the COALESCE calls above
        // replace.
        query.AppendLine("FROM [dbo].[InventoryItems] AS [ii]");
        query.AppendLine("INNER JOIN [dbo].[ExportItems] AS [ex]");
        query.AppendLine("    ON [ii].[Id] = [ex].[InventoryItemID]");
        query.AppendLine("LEFT OUTER JOIN [dbo].[Emails] AS [eml]");
        query.AppendLine("    ON [ii].[Id] = [eml].[InventoryId] ");
        query.AppendLine("LEFT OUTER JOIN [dbo].[EmailAppointments] AS [appt]");
        query.AppendLine("    ON [ii].[Id] = [appt].[InventoryId] ");
        query.AppendLine("LEFT OUTER JOIN [dbo].[ContentItems] AS [txt]");
        query.AppendLine("    ON [ii].[Id] = [txt].[InventoryId]");
        query.AppendLine("LEFT OUTER JOIN [dbo].[CommunicationItems] AS [comm]");
        query.AppendLine("    ON [ii].[Id] = [comm].[InventoryId] ");        
        query.AppendLine("LEFT OUTER JOIN [dbo].[Sources] AS [src]");
        query.AppendLine("    ON [ii].[SourceId] = [src].[Id] ");
        query.AppendLine("LEFT OUTER JOIN [dbo].[InventoryItems] AS [pidii]");
        query.AppendLine("    ON [ii].[Pid] = [pidii].[Id]");
        query.AppendLine("LEFT OUTER JOIN [dbo].[InventoryItems] AS [invpidii]");
        query.AppendLine("    ON [ii].[InventoryPid] = [invpidii].[Id]");
        query.AppendLine("LEFT OUTER JOIN [dbo].[InventoryItems] AS [fampidii]");
        query.AppendLine("    ON [ii].[FamilyPid] = [fampidii].[Id]");
        // Must match the modes whose column blocks read [doc]. Without this join, those columns
        // would name an unknown alias and the query would fail.
        if (mode == ReaderModes.LoadFiles || mode == ReaderModes.IxvaroDirectExport)
        {
          query.AppendLine("LEFT OUTER JOIN [dbo].[Edocuments] AS [doc]");
          query.AppendLine("    ON [ii].[Id] = [doc].[InventoryId]");
        }
        // The same pairing applies to contact, journal, task and dlist, which only LoadFiles
        // columns use. The dlist join carries the IPM.DISTLIST condition, so the member subquery
        // finds a row only for distribution lists.
        if (mode == ReaderModes.LoadFiles)
        {
          query.AppendLine("LEFT OUTER JOIN [dbo].[EmailContacts] AS [contact]");
          query.AppendLine("    ON [ii].[Id] = [contact].[InventoryId]");
          query.AppendLine("LEFT OUTER JOIN [dbo].[EmailJournals] AS [journal]");
          query.AppendLine("    ON [ii].[Id] = [Journal].[InventoryId]");
          query.AppendLine("LEFT OUTER JOIN [dbo].[EmailTasks] AS [task]");
          query.AppendLine("    ON [ii].[Id] = [task].[InventoryId]");
          query.AppendLine("LEFT OUTER JOIN [dbo].[Emails] AS [dlist]");
          query.AppendLine("    ON [ii].[Id] = [dlist].[InventoryId] AND [dlist].[MsgClass]='IPM.DISTLIST'");
        }
        // Joins only the highest-Id error for this export and item, so an item with several errors
        // still yields one row. @exportId here is the same parameter as in the WHERE clause.
        query.AppendLine("LEFT OUTER JOIN [dbo].[ExportErrors] AS [err]");
        query.AppendLine(
                  "    ON [err].[Id] = (SELECT TOP 1 [ee].[Id] FROM [dbo].[ExportErrors] [ee] " +
                  "\r\n                     WHERE [ee].[ExportId]=@exportId AND [ii].[Id] = [ee].[InventoryId] ORDER BY [ee].[Id] DESC)");

        // Builds the IN list. For example, the first two names give 'EncryptedFile',
        // 'StoreOpenFailure': Join places quote, comma, space and quote between names, and the
        // outer quotes close the first and last names.
        var exceptionTypes = $"'{string.Join("', '", IncludedExceptionTypes)}'";

        // Picks one exception per item, the highest Id among the listed types, whatever the
        // export. Exceptions of other types never reach ErrorMessage.
        query.AppendLine($@"LEFT OUTER JOIN [dbo].[Exceptions] AS [exception]
    ON [exception].[Id] = (SELECT TOP 1 [exc].[Id] 
                           FROM [dbo].[Exceptions] [exc]
                           WHERE [ii].[Id] = [exc].[InventoryId]
                           AND [exc].[ExceptionType] IN ({exceptionTypes})
                           ORDER BY [exc].[Id] DESC)");

        // @ids has no parentheses, which T-SQL does not accept as written. The caller's data
        // access layer must therefore expand it into a value list before the query runs.
        query.AppendLine("WHERE [ex].[ExportId]=@exportId AND [ii].[Id] IN @ids");
        // Load-file and direct modes skip export rows that have no location.
        if (mode == ReaderModes.LoadFiles || mode == ReaderModes.IxvaroDirectExport)
        {
          query.AppendLine("    AND [ex].[ExportLocationId] IS NOT NULL");
        }
        // Direct export reads only rows still at IsExported = 0, so rows already flagged as
        // exported are left out.
        if (mode == ReaderModes.IxvaroDirectExport)
        {
          query.AppendLine("    AND [ex].[IsExported] = 0");
        }

        // Sorts by the select alias, which SQL Server allows. Because the alias is
        // COALESCE(Ordinal, 0), rows with no ordinal sort together with those at 0.
        query.AppendLine("ORDER BY [Ordinal]");
        return query.ToString();
      }

      /// <summary>
      /// Export is the narrowest column set apart from optional text. IxvaroDirectExport adds
      /// IxvaroFileUri, document metadata and the unexported filter. LoadFiles adds document
      /// metadata plus the flag, contact, journal, task and distribution list fields.
      /// </summary>
      public enum ReaderModes { Export, LoadFiles, IxvaroDirectExport }
  }
}
