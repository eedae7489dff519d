/*
 * Builds the text of a SQL SELECT that returns metadata for a set of inventory items, joining
 * email, appointment, document and content tables, and in Export mode also export details for one
 * export. The text is built in a fixed order: column list, trailing-comma trim, FROM with joins,
 * then WHERE. The mode is tested in three places, and those three additions must stay together for
 * the query to be valid.
 */
using System;
using System.Text;

namespace Ixvaro.EdaIntegration.Exports {
    /// <summary>
    /// Because the second argument is true, any code that references this class fails to compile
    /// instead of only getting a warning.
    /// </summary>
    [Obsolete("Replaced by using Linq in ApiExportDocumentReader", true)]
    class MetadataSelectGenerator {
        /// <summary>
        /// ReaderMode.Export adds export columns, an inner join and an export filter; any other
        /// mode leaves all three out.
        /// </summary>
        public static string Generate(ReaderMode mode) {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT");
            sb.AppendLine("[ii].[Id],");
            sb.AppendLine("[ii].[InventoryPid],");
            sb.AppendLine("[ii].[FamilyPid],");
            sb.AppendLine("[ii].[Lvl] AS [Level],");
            sb.AppendLine("[ii].[FileCat],");
            sb.AppendLine("[ii].[ParentCat],");
            sb.AppendLine("[ii].[Originator],");
            sb.AppendLine("[ii].[MailStoreId],");
            sb.AppendLine("[ii].[CompositeName],");
            sb.AppendLine("[ii].[Encrypted],");
            sb.AppendLine("[ii].[Decrypted],");
            sb.AppendLine("[ii].[Password],");
            // Hash and Uuid are trimmed on both sides, so padded stored values come out without
            // surrounding spaces.
            sb.AppendLine("LTRIM(RTRIM([ii].[Hash])) AS [Hash],");
            sb.AppendLine("[ii].[Size],");
            sb.AppendLine("[ii].[FileType],");
            sb.AppendLine("[ii].[FileTypeDesc] AS [FileTypeDescription],");
            sb.AppendLine("LTRIM(RTRIM([ii].[Uuid])) AS [Uid],");
            sb.AppendLine("[ii].[Created] AS [Imported],");
            sb.AppendLine("[ii].[CompositeUri] AS [FileUri],");
            sb.AppendLine("[ii].[Filename] AS [FileName],");
            sb.AppendLine("[ii].[HasChildren] AS [HasAttachments],");
            sb.AppendLine("[ii].[Duplicate] AS [IsDuplicate],");
            sb.AppendLine("[ii].[DateFilterLowerBound],");
            sb.AppendLine("[ii].[DateFilterUpperBound],");
            sb.AppendLine("[ii].[MimeType],");
            // COALESCE turns NULL into 0, so these flags are never NULL in the result.
            sb.AppendLine("COALESCE([ii].[IsCompound],0) AS [IsCompound],");
            sb.AppendLine("COALESCE([ii].[IsCompoundChild],0) AS [IsCompoundChild],");
            sb.AppendLine("[ii].[CustodianId],");
            sb.AppendLine("[ii].[SourceId],");
            sb.AppendLine("[ii].[DirectoryId],");
            // The txt columns come from a LEFT OUTER JOIN, so an item with no ContentItems row
            // gets TextSize 0 and empty text rather than NULL.
            sb.AppendLine("COALESCE([txt].[ContentSize],0) AS [TextSize],");
            sb.AppendLine("COALESCE([txt].[Headers],'') AS [ContentHeaders],");
            sb.AppendLine("COALESCE([txt].[Content],'') AS [Text],");

            // These columns use the ex alias, which exists only through the join added at the
            // second Export check below; adding columns here without that join makes the query
            // invalid.
            if (mode == ReaderMode.Export) {
                sb.AppendLine("[ex].[ExportNumber] as [ExportNumber],");
                sb.AppendLine("[ex].[ExportPath],");
                sb.AppendLine("[ex].[ExportNativeFileTitle],");
                sb.AppendLine("[ex].[ExportTextFileTitle],");
            }

            // DocumentId is not coalesced, so it is NULL for items with no Edocuments row, while
            // the text fields after it become empty strings.
            sb.AppendLine("[doc].[InventoryId] AS [DocumentId],");
            sb.AppendLine("COALESCE([doc].[DocTitle],'') AS [Title],");
            sb.AppendLine("COALESCE([doc].[DocSubject],'') AS [Subject],");
            sb.AppendLine("COALESCE([doc].[DocCategory],'') AS [Categories],");
            sb.AppendLine("COALESCE([doc].[DocKeywords],'') AS [KeyWords],");
            sb.AppendLine("COALESCE([doc].[DocComments],'') AS [Comments],");
            sb.AppendLine("COALESCE([doc].[DocOrganization],'') AS [Organization],");
            sb.AppendLine("COALESCE([doc].[DocApplicationName],'') AS [Application],");
            sb.AppendLine("COALESCE([doc].[DocTemplate],'') AS [Template],");
            sb.AppendLine("COALESCE([doc].[DocAuthor],'') AS [Author],");
            sb.AppendLine("COALESCE([doc].[DocLastAuthor],'') AS [LastAuthor],");
            sb.AppendLine("COALESCE([doc].[DocRevision],'') AS [Revision],");
            // Date columns are left without COALESCE and stay NULL when no matching row exists.
            sb.AppendLine("[doc].[DocCreated] AS [Created],");
            sb.AppendLine("[doc].[DocLastMod] AS [LastModified],");
            sb.AppendLine("[doc].[DocLastPrint] AS [LastPrinted],");
            sb.AppendLine("COALESCE([doc].[DocHasComments],0) AS [HasComments],");
            sb.AppendLine("COALESCE([doc].[DocHasTrackedChanges],0) AS [HasTrackedChanges],");
            sb.AppendLine("COALESCE([doc].[DocHasHiddenRowsCols],0) AS [HasHiddenRowsCols],");
            sb.AppendLine("COALESCE([doc].[DocHasHiddenSheets],0) AS [HasHiddenSheets],");
            sb.AppendLine("COALESCE([doc].[DocHasHiddenSlides],0) AS [HasHiddenSlides],");
            sb.AppendLine("COALESCE([doc].[DocHasSpeakerNotes],0) AS [HasSpeakerNotes],");
            sb.AppendLine("COALESCE([doc].[DocHasImages],0) AS [HasImages],");
            // EmailId is NULL for items with no Emails row, which separates emails from other
            // items in the result.
            sb.AppendLine("[eml].[InventoryId] AS [EmailId],");
            sb.AppendLine("RTRIM(COALESCE([eml].[EmailClient],'')) AS [EmailClient],");
            sb.AppendLine("COALESCE([eml].[Subject],'') AS [EmailSubject],");
            sb.AppendLine("[eml].[Sent] AS [Sent],");
            sb.AppendLine("[eml].[Received] AS [Received],");
            sb.AppendLine("COALESCE([eml].[From],'') AS [From],");
            sb.AppendLine("COALESCE([eml].[Domain],'') AS [FromDomain],");
            sb.AppendLine("COALESCE([eml].[To],'') AS [To],");
            sb.AppendLine("COALESCE([eml].[CC],'') AS [CC],");
            sb.AppendLine("COALESCE([eml].[BCC],'') AS [BCC],");
            sb.AppendLine("COALESCE([eml].[Attach],'') AS [Attachments],");
            sb.AppendLine("COALESCE([eml].[EntryId],'') AS [EntryId],");
            sb.AppendLine("COALESCE([eml].[ConversationTopic],'') AS [ConversationTopic],");
            sb.AppendLine("COALESCE([eml].[ConversationIndex],'') AS [ConversationIndex],");
            sb.AppendLine("COALESCE([eml].[ConversationId],'') AS [ConversationId],");
            sb.AppendLine("COALESCE([eml].[InReplyToID],'') AS [InReplyToID],");
            sb.AppendLine("COALESCE([eml].[IntMsgId],'') AS [InternetMessageId],");
            sb.AppendLine("COALESCE([eml].[MsgClass],'') AS [MessageClass],");
            sb.AppendLine("COALESCE([eml].[Headers],'') AS [Headers],");
            // The appt columns come from EmailAppointments and are NULL or empty for items that
            // are not appointments.
            sb.AppendLine("[appt].[AppointmentStart] AS [AppointmentStart],");
            sb.AppendLine("[appt].[AppointmentEnd] AS [AppointmentEnd],");

            sb.AppendLine("COALESCE([eml].[Importance],'') AS [Importance],");
            sb.AppendLine("COALESCE([eml].[Sensitivity],'') AS [Sensitivity],");
            sb.AppendLine("COALESCE([eml].[UnRead],0) AS [UnRead],");
            sb.AppendLine("COALESCE([eml].[UnSent],0) AS [UnSent],");
            sb.AppendLine("COALESCE([eml].[IconIndex],'') AS [IconIndex],");
            sb.AppendLine("COALESCE([eml].[CodePage],'') AS [CodePage],");
            
            sb.AppendLine("COALESCE([appt].[Organizer],'') AS [Organizer],");
            sb.AppendLine("COALESCE([appt].[Location],'') AS [Location],");
            sb.AppendLine("COALESCE([appt].[Required],'') AS [Required],");
            sb.AppendLine("COALESCE([appt].[Optional],'') AS [Optional],");
            sb.AppendLine("COALESCE([eml].[ReadReceipt],'') AS [ReadReceipt],");
            sb.AppendLine("COALESCE([eml].[DelivReceipt],'') AS [DeliveryReceipt],");

            // The last column line always ends with a comma and newline; trailing newline
            // characters are trimmed, then the comma, so the column list ends before FROM without
            // a dangling comma.
            if (sb.ToString().EndsWith("," + Environment.NewLine))
                sb = new StringBuilder(sb.ToString().TrimEnd(Environment.NewLine.ToCharArray()).TrimEnd(','));
            
            sb.AppendLine("FROM [dbo].[InventoryItems] AS [ii]");

            if (mode == ReaderMode.Export) {
                // An INNER JOIN drops every inventory item that has no ExportItems row, so Export
                // mode returns only exported items.
                sb.AppendLine("INNER JOIN [dbo].[ExportItems] AS [ex]");
                sb.AppendLine("    ON [ii].[Id] = [ex].[InventoryItemID]");
            }

            // The remaining joins are LEFT OUTER, so each item matched by the WHERE clause is
            // returned even when it has no email, appointment, document or content row.
            sb.AppendLine("LEFT OUTER JOIN [dbo].[Emails] AS [eml]");
            sb.AppendLine("    ON [ii].[Id] = [eml].[InventoryId] ");
            sb.AppendLine("LEFT OUTER JOIN [dbo].[EmailAppointments] AS [appt]");
            sb.AppendLine("    ON [ii].[Id] = [appt].[InventoryId] ");
            sb.AppendLine("LEFT OUTER JOIN [dbo].[Edocuments] AS [doc]");
            sb.AppendLine("    ON [ii].[Id] = [doc].[InventoryId]");
            sb.AppendLine("LEFT OUTER JOIN [dbo].[ContentItems] AS [txt]");
            sb.AppendLine("    ON [ii].[Id] = [txt].[InventoryId]");
            // @ids must be supplied by the caller as the set of inventory item ids to return.
            sb.AppendLine("WHERE [ii].[Id] IN @ids");

            // @exportId is required only in Export mode and limits the export rows to one export.
            if(mode == ReaderMode.Export)
                sb.AppendLine("  AND [ex].[ExportId]=@exportId");

            // Returns the complete SQL text; it contains placeholders and no values.
            return sb.ToString();
        }
    }
}
