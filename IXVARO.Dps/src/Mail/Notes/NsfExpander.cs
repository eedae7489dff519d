/*
 * Reads a Notes database through a NotesDatabaseManager and turns each note into a child DpsEmail
 * carrying metadata, plain-text content, optional hashes and, when enabled, expanded attachments.
 * ExpandAll opens the database and gathers folder and view names with GetViews. ExpandViews then
 * walks each listed view and, when notes remain unseen, the database's whole document collection,
 * passing every note to CreateAndProcessMessage. The _uniqueIds set is shared across that walk so
 * a note filed in several folders is emitted once per locator, and CurrentOffset against
 * StartAtOffset lets a resumed run skip notes it already counted. ExpandSingle and ExtractFile
 * instead reopen the file and locate one note from a stored locator. ProcessMessage runs the
 * per-note steps in a fixed order: metadata, content, hashing, content headers, then attachment
 * expansion.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Domino;
using dtSearch.Engine;
using IXVARO.Dps.ContainerProgress;
using IXVARO.Dps.Hashing;
using IXVARO.Dps.Mail.Meta;
using IXVARO.FileIdentification;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps.Content;

#endregion Usings

namespace IXVARO.Dps.Mail.Notes
{
  #region Class: NsfExpander

  /// <summary>
  /// Expander for Notes database stores; _uniqueIds is per-instance state that ExpandAll clears at
  /// the start of each database walk and CreateAndProcessMessage fills.
  /// </summary>
  public class NsfExpander : NsfExpanderBase
  {
    #region Fields

    /// <summary>
    /// A view with exactly this selection formula matches every note, so GetViews drops it; notes
    /// that no other view reached are still picked up by the all-documents pass at the end of
    /// ExpandViews.
    /// </summary>
    private const string SelectAllViewFormula = "SELECT @All";
    /// <summary>
    /// Excluded as a folder by GetViews, and mapped to AllSystemViewAlias as a folder name by
    /// ExpandViews.
    /// </summary>
    private const string AllSystemViewName = "($All)";
    /// <summary>
    /// Folder label given to notes emitted by the all-documents pass, i.e. notes that were not
    /// found in any walked view.
    /// </summary>
    private const string AllSystemViewAlias = "(No Folder)";

    /// <summary>
    /// Locators of notes already emitted in the current walk; a note whose locator is present is
    /// skipped, and the set's size is compared with the all-documents count to decide whether a
    /// leftover pass is needed.
    /// </summary>
    private HashSet<string> _uniqueIds = new HashSet<string>();

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Top-level expander with no parent.
    /// </summary>
    public NsfExpander() :
      this(null)
    {
    }

    public NsfExpander(ExpanderBase parentExpander)
      : base(parentExpander)
    {
      SupportsBufferedInput = false; //Domino complains about a bad UNID when creating the NotesDocument from bytes
      // Resuming works by counting notes in CreateAndProcessMessage and skipping those whose
      // running offset is below StartAtOffset.
      SupportsStartAtOffset = true;
    }

    #endregion Constructors

    #region Properties

    public override Expanders ExpanderType
    {
      get { return Expanders.NsfExpander; }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Rebuilds one email from targetUri.Locator; unlike ExpandAll it neither checks bitness nor
    /// touches _uniqueIds or CurrentOffset, and the email takes the parent's EmbedOffset instead of
    /// a running count.
    /// </summary>
    public override DpsDocument ExpandSingle(DpsDocument parentDoc, Byte[] parentBuffer, UriPoint targetUri)
    {
      parentDoc.WorkingFile.TryRemoveReadOnlyAttribute();

      using (NotesDatabaseManager dbMgr = new NotesDatabaseManager())
      {
        dbMgr.OpenDatabase(parentDoc.WorkingFile);

        // The locator may be either a notes URL or a bare UNID; FindNotesDocument picks the lookup
        // by its prefix.
        NotesDocument note = FindNotesDocument(dbMgr.NotesDb, targetUri.Locator);

        string parentFolder = targetUri.CompositeFolderPart;
        DpsEmail doc = parentDoc.NewEmailFromStore(MailUtil.FileTitleFromSubject(note.GetItemText("Subject"), "lnd"), parentFolder,
          parentDoc.EmbedOffset, targetUri.Locator);

        doc.IsReanalyzedDoc = true;

        // The email is announced before ProcessMessage fills it, the same order
        // CreateAndProcessMessage uses, with a fresh NsfItemExpander for attachments.
        DocumentExpanded(doc);
        ProcessMessage(doc, new NsfItemExpander(this), NotesDatabaseManager.Session, note);
        return doc;
      }
    }

    /// <summary>
    /// Opens the database, records its template and title, collects view names and walks them; open
    /// or view failures are recorded on the parent as ParseExceptions and end the method, while a
    /// RetryableFileAccessException escapes to the caller.
    /// </summary>
    public override void ExpandAll(DpsDocument parentDoc, Byte[] parentBuffer)
    {
      // A process of the wrong bitness only flags the parent document; nothing is opened or
      // expanded.
      if (!IsProcessThirtyTwoBit)
      {
        parentDoc.IsIncorrectBitness = true;
        return;
      }

      Log.Info($"Processing {parentDoc.FullPath}");

      parentDoc.WorkingFile.TryRemoveReadOnlyAttribute();
      // Expand is flagged before opening, so it stays set even when the open fails and the method
      // returns early.
      parentDoc.AppliedProcesses |= SubProcessFlags.Expand;

      List<string> viewNames = null;

      using (NotesDatabaseManager dbMgr = new NotesDatabaseManager())
      {
        try
        {
          dbMgr.OpenDatabase(parentDoc.WorkingFile);

          try
          {
            // Some databases reject this setting; the failure is ignored and expansion continues
            // without folder references.
            dbMgr.NotesDb.FolderReferencesEnabled = true;
          }
          catch
          {
          }

          // Null template and title are stored as empty strings.
          parentDoc.Template = dbMgr.NotesDb.TemplateName ?? string.Empty;
          parentDoc.Title = dbMgr.NotesDb.Title ?? string.Empty;

          viewNames = GetViews(dbMgr.NotesDb);

          // An empty view list is treated as a failure: the generic handler below records it as a
          // ParseException and nothing is expanded.
          if (viewNames == null || viewNames.Count == 0)
          {
            throw new InvalidOperationException("Notes database contained no 'Views' or requires a certificate.");
          }
        }
        catch (RetryableFileAccessException retry)
        {
          throw retry; //let the backup service attempt to retry this process later
        }
        catch (FileAccessException fae)
        {
          Log.Warning($"Error opening '{parentDoc.FullPath}': {fae.ToLogMessage()}");
          parentDoc.Exceptions.Add(new ParseException(FileCategory.LotusNotesStore, SubProcessFlags.Expand, fae.Message, fae));
          return;
        }
        catch (Exception ex)
        {
          Log.Warning($"Error processing '{parentDoc.FullPath}': {ex.ToLogMessage()}");
          parentDoc.Exceptions.Add(new ParseException(FileCategory.LotusNotesStore, SubProcessFlags.Expand, ex.Message, ex));
          return;
        }

        // Cleared only after a successful open, right before the walk, so duplicate detection
        // starts fresh for each database.
        _uniqueIds.Clear();

        // Runs inside the using block so the database stays open for the whole walk, including the
        // all-documents pass.
        ExpandViews(parentDoc, viewNames, NotesDatabaseManager.Session, dbMgr.NotesDb);
      }
    }

    /// <summary>
    /// Resolves the navigator's current point to a note, advances the navigator past it and hands
    /// the rest of the path to NsfItemExpander, which extracts an item of that note.
    /// </summary>
    public override void ExtractFile(string parentFilePath, Byte[] parentBuffer, UriNavigator navigator)
    {
      parentFilePath.TryRemoveReadOnlyAttribute();
      if (Cancelled)
      {
        return;
      }

      // An endpoint here means the note itself was requested, and a note has no file form to write
      // out.
      if (navigator.IsEndPoint)
        throw new NotSupportedException("Lotus notes emails cannot be extracted because there is no native format available.");

      using (NotesDatabaseManager dbMgr = new NotesDatabaseManager())
      {
        dbMgr.OpenDatabase(parentFilePath);

        NotesDocument notesDoc = FindNotesDocument(dbMgr.NotesDb, navigator.CurrentPoint.Locator);

        // Advanced before the hand-off so NsfItemExpander reads the point that follows the note.
        navigator.CurrentPointIndex++;

        using (NoteWrapper nw = new NoteWrapper(NotesDatabaseManager.Session, notesDoc))
        {
          new NsfItemExpander(this).ExtractFile(nw, navigator);
        }
      }
    }

    #endregion Methods

    #region Private Methods

    /// <summary>
    /// Collects names in three steps: user folders that are neither system views nor listed as
    /// unwanted; non-folder views whose names do not start with "("; then each named system view
    /// that exists. A name added twice only costs a second walk, because notes already seen are
    /// skipped by locator.
    /// </summary>
    private static List<string> GetViews(NotesDatabase db)
    {
      List<string> views = new List<string>();
      string[] systemViews = new string[] { "($Inbox)", "($Sent)", "($Calendar)", "($Meetings)", "($Contacts)", "($ToDo)", "($Journal)", "($Drafts)", "($Trash)" };
      string[] unwantedFoldersFolder = new string[] { AllSystemViewName, "(Group Calendars)" };

      // A database without views yields an empty list, which ExpandAll turns into a recorded
      // failure.
      if (db.Views == null)
      {
        return views;
      }

      // view all folders 
      foreach (NotesView view in db.Views)
      {
        // Turning off AutoUpdate stops the view from refreshing while it is being read.
        view.AutoUpdate = false;

        if (view.SelectionFormulaSafe() == SelectAllViewFormula) //don't expand 'Other notes' view, we already have all the others 
        {  continue;
        }
        if (view.IsFolderSafe())
        {
          if (!view.IsSystemView() && !unwantedFoldersFolder.Contains(view.Name, StringComparer.CurrentCultureIgnoreCase))
          {
            views.Add(view.Name);
          }
        }
        else if (!view.Name.StartsWith("("))
        {
          views.Add(view.Name);
        }
      }

      //make sure we have each of our system views.
      foreach (String systemViewName in systemViews)
      {
        if (db.GetView(systemViewName) != null)
        {
          views.Add(systemViewName);
        }
      }

      return views;
    }

    /// <summary>
    /// Walks each named view, emitting notes via CreateAndProcessMessage, then walks AllDocuments
    /// when it holds more notes than distinct locators seen, so unfiled notes are also emitted
    /// under AllSystemViewAlias.
    /// </summary>
    private void ExpandViews(DpsDocument parentDoc, List<string> viewNames, NotesSession session, NotesDatabase database)
    {
      // Read once and used both for the progress total and for the leftover pass.
      NotesDocumentCollection allDocs = database.AllDocuments;

      // Only a top-level container sets up count-based progress; seeding
      // NumDocsCompletedPreviously with StartAtOffset makes a resumed run report the skipped notes
      // as already done.
      if (parentDoc.Depth == 0)
      {
        parentDoc.ContainerProgress = new ContainerCountProgress(parentDoc.Size, allDocs != null ? allDocs.Count : 0);
        ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompletedPreviously = StartAtOffset;
      }

      // Shared by the view loops and the leftover pass, so the 500-note GC rhythm continues across
      // views.
      int documentCounter = 0;
      NsfItemExpander nsfItemExpander = new NsfItemExpander(this);

      foreach (string viewName in viewNames)
      {
        if (string.IsNullOrEmpty(viewName))
        {
          continue;
        }

        NotesView view = database.GetView(viewName);
        if (view == null)
        {
          continue;
        }

        view.AutoUpdate = false;

        // Folder name given to each email from this view; other view names are made usable as
        // Windows path segments.
        string parentFolder = viewName == AllSystemViewName ? AllSystemViewAlias : viewName.ToSafeWindowsPath();
        // GetNextDocument takes the current note, so the next note is fetched from it only after
        // it has been processed.
        NotesDocument note = view.GetFirstDocument();
        while (note != null)
        {
          CreateAndProcessMessage(parentDoc, nsfItemExpander, session, note, parentFolder);

          //Clean up after 500 documents
          if (++documentCounter % 500 == 0)
          {
            GCHelper.PerformFullGC();
            documentCounter = 0;
          }

          // Cancelling ends only this view's loop; later views are still opened, but
          // CreateAndProcessMessage returns at once and the Cancelled check stops each of them
          // after one note.
          if (Cancelled)
          {
            break;
          }

          note = view.GetNextDocument(note);
        }
      }

      //If the database doesn't have any documents in the system views process them.
      if (allDocs == null)
      {
        return;
      }

      // Example: 1200 notes in the database but 1150 locators seen means the full collection is
      // walked again; the 1150 known notes are skipped with a pulse each and the other 50 are
      // emitted.
      if (allDocs.Count > _uniqueIds.Count)
      {
        NotesDocument doc;
        try
        {
          doc = allDocs.GetFirstDocument();
        }
        catch (Exception ex)
        {
          Log.Warning(@"Error expanding NsfViews for " + parentDoc.FullPath + ": " + ex);
          // An error whose message mentions a disk quota ends this pass quietly after logging; any
          // other error propagates to the caller.
          if (ex.Message.Contains("disk quota"))
          {
            doc = null;
          }
          else
          {
            throw;
          }
        }

        while (doc != null)
        {
          // Notes reached only here are filed under the "(No Folder)" alias.
          CreateAndProcessMessage(parentDoc, nsfItemExpander, session, doc, AllSystemViewAlias);

          //Clean up after 500 documents
          if (++documentCounter % 500 == 0)
          {
            GCHelper.PerformFullGC();
            documentCounter = 0;
          }

          if (Cancelled)
          {
            break;
          }

          try
          {
            doc = allDocs.GetNextDocument(doc);
          }
          catch (Exception ex)
          {
            Log.Warning($"Error expanding NsfViews for {parentDoc.FileTitle}, Notes Doc ID {doc?.NoteID}: {ex}");
            if (ex.Message.Contains("disk quota"))
            {
              doc = null;
            }
            else
            {
              throw;
            }
          }
        }
      }

      // Final progress report after both passes.
      ShowProgress(true);
    }

    /// <summary>
    /// Emits one note as a child email unless it was already seen or falls before the resume
    /// offset; on success it updates container progress.
    /// </summary>
    private void CreateAndProcessMessage(DpsDocument parentDoc, NsfItemExpander nsfItemExpander, NotesSession session, NotesDocument note, string parentFolder)
    {
      if (Cancelled)
      {
        return;
      }

      // A note with an empty locator is never added to _uniqueIds, so it cannot be matched as a
      // duplicate.
      string locator = note.Locator();
      if (!string.IsNullOrEmpty(locator))
      {
        if (_uniqueIds.Contains(locator))
        {
          // Duplicates still pulse so progress stays alive, and they return before CurrentOffset
          // changes, so offsets count distinct notes only.
          OnPulse(null);
          return;
        }

        _uniqueIds.Add(locator);
      }

      //skip until offset
      if (++CurrentOffset < StartAtOffset)
      {
        OnPulse(null);
        return;
      }

      string mailFileName = MailUtil.FileTitleFromSubject(note.GetItemText("Subject"), "lnd");

      //mail messages from notes databases
      try
      {
        // The running offset and the locator are stored on the email; the locator is what
        // ExpandSingle and ExtractFile later use to find the note again.
        DpsEmail doc = parentDoc.NewEmailFromStore(mailFileName, parentFolder, CurrentOffset, locator, note.Size);

        DocumentExpanded(doc);

        // A note without a locator still appears as an email, carrying an exception instead of
        // processed metadata and content.
        if (string.IsNullOrEmpty(locator))
        {
          doc.Exceptions.Add(new ParseException(FileCategory.None, SubProcessFlags.Expand, "Unable to access note."));
          return;
        }

        ProcessMessage(doc, nsfItemExpander, session, note);
      }
      catch (Exception ex)
      {
        Log.Error($"Error processing message: {parentDoc.FullPath} | {parentFolder} | {mailFileName}{Environment.NewLine}{ex.ToLogMessage()}");
        // The error is logged with path, folder and title and rethrown, which ends the whole walk.
        throw;
      }

      // NumDocsCompleted takes CurrentOffset, so it includes notes skipped for the resume offset.
      if (parentDoc.ContainerProgress != null)
      {
        ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompleted = CurrentOffset;
      }

      ShowProgress(false);
    }

    /// <summary>
    /// Runs metadata, content, hashing, content-header handling and attachment expansion for one
    /// note through a single NoteWrapper; metadata and content failures are recorded on the email
    /// instead of thrown.
    /// </summary>
    private void ProcessMessage(DpsEmail doc, NsfItemExpander nsfItemExpander, NotesSession session, NotesDocument note)
    {
      using (NoteWrapper nw = new NoteWrapper(session, note))
      {
        try
        {
          doc.AppliedProcesses |= SubProcessFlags.Meta;
          SetNoteMetadata(doc, nw);
        }
        catch (Exception ex)
        {
          doc.Exceptions.Add(new MetadataExtractionException("Failed to retrieve all metadata for the message", ex));
        }

        // Content is read whenever MailUtil.ContentRequired says so, which can include runs where
        // content is only needed for hashing.
        if (MailUtil.ContentRequired(this))
        {
          try
          {
            doc.AppliedProcesses |= SubProcessFlags.Content;
            SetContent(doc, note, nw);
          }
          catch (Exception ex)
          {
            doc.Exceptions.Add(new ContentExtractonException(ex.Message, ex));
          }
        }

        // Hashing happens only when the listing asks for it and this analysis does all hashing;
        // attachment hashes are collected before HashMailItem runs.
        if ((ListingSubProcesses & SubProcessFlags.Hash) == SubProcessFlags.Hash && AnalysisPerformsAllHashing)
        {
          if ((RequiredMailHashFields & MailHashFlags.AttContent) == MailHashFlags.AttContent && nw.HasAttachments)
          {
            //set doc.AttachmentMd5Hashes
            HashAttachments(doc, nw);
          }

          HashMailItem(doc);
        }

        // Content extracted without the listing asking for it (Content applied but not requested)
        // is cleared again; otherwise headers are built and stored.
        if ((ListingSubProcesses & SubProcessFlags.Content) != SubProcessFlags.Content && (doc.AppliedProcesses & SubProcessFlags.Content) == SubProcessFlags.Content)
        {
          doc.ResetContentFields();
        }
        else
        {
          //Update email content w/ headers
          string headers = ContentHeaders.GetContentHeaders(doc);
          // Headers go either into the content text itself or into a separate ContentHeaders
          // field.
          if (IncludeMetadataInContent)
          {
            doc.Content = ContentHeaders.AddHeaderToContent(doc.Content, headers);
          }
          else
          {
            doc.ContentHeaders = headers;
          }

          // ContentSize counts the final text including any prepended headers; content larger than
          // MaxContentBuffer is handed to PutContent.
          doc.ContentSize = doc.Content?.Length ?? 0;
          if (doc.ContentSize > MaxContentBuffer)
          {
            PutContent(doc, doc.Content);
          }
        }

        if (ExpandEmailAttachments && nw.HasAttachments)
        {
          // Reset so attachment offsets start again at 0 for every note.
          nsfItemExpander.CurrentOffset = 0;
          nsfItemExpander.ExpandNote(doc, nw);
        }
      }
    }

    #endregion Private Methods

    #region Static Methods

    /// <summary>
    /// Fills identification, message class, subject, ids, dates, addresses, receipts and the
    /// class-specific data of an email from the note's items, and sets display attachment names.
    /// </summary>
    internal void SetNoteMetadata(DpsEmail doc, NoteWrapper nw)
    {
      string strTemp = string.Empty;
      doc.AppliedProcesses |= SubProcessFlags.Identify;
      // Every note is identified as a MIME message, whatever its form.
      doc.FileType = IXVARO.FileIdentification.WellKnownFileType.InternetMessageMime;
      ApplyFileDescriptions(doc);

      doc.MessageClass = GetMessageClass(nw.Note);

      doc.Subject = nw.Note.GetItemText("Subject");
      doc.Size = nw.Note.Size;

      //Set the Message Id
      strTemp = nw.Note.GetItemText("$MessageID");
      // A blank $MessageID gives an empty id; otherwise the surrounding angle brackets are
      // trimmed.
      doc.IntMsgId = (string.IsNullOrWhiteSpace(strTemp)) ? string.Empty : strTemp.TrimBrackets();

      // The Topic item wins when present; otherwise the subject is normalized into a topic.
      doc.ConversationTopic = nw.Note.HasItem("Topic") ? nw.Note.GetItemText("Topic") : MailUtil.NormalizeEmailSubject(doc.Subject);

      strTemp = string.Empty;
      strTemp = nw.Note.GetItemText("In_Reply_To");
      doc.InReplyToId = (string.IsNullOrWhiteSpace(strTemp)) ? string.Empty : strTemp.TrimBrackets();

      // Any non-empty Importance goes through GetImportance, which maps 0 or unparsable text to 1.
      strTemp = nw.Note.GetItemText("Importance");
      if(!string.IsNullOrEmpty(strTemp))
      {
        doc.Importance = GetImportance(nw.Note);
      }
      else
      {
        doc.Importance = 1; //Normal
      }

      doc.Sent = GetTimestamp(nw.Note, "PostedDate");
      doc.Received = GetTimestamp(nw.Note, "DeliveredDate");
      // Created and LastModified that are not DateTime values become default(DateTime); when
      // UpdateDates rejects them, the sent time is used for both dates.
      if (!doc.UpdateDates(nw.Note.Created as DateTime? ?? default(DateTime),
          nw.Note.LastModified as DateTime? ?? default(DateTime), DocDateSource.Note))
      {
        doc.UpdateDates(doc.Sent, doc.Sent, DocDateSource.Note);
      }
      doc.From = GetFromAddressEntry(nw.Note);
      doc.To = GetAddressEntryList(nw.Note, "SendTo");
      doc.Cc = GetAddressEntryList(nw.Note, "CopyTo");
      doc.Bcc = GetAddressEntryList(nw.Note, "BlindCopyTo");

      // The sender's domain comes from the SMTP address, else from the X.400 address, and stays
      // unset when neither exists.
      if (!string.IsNullOrWhiteSpace(doc.From.SmtpAdress))
      {
        doc.FromDomain = MailUtil.DomainFromAddress(doc.From.SmtpAdress);
      }
      else if (!string.IsNullOrWhiteSpace(doc.From.X400Address))
      {
        doc.FromDomain = MailUtil.DomainFromAddress(doc.From.X400Address);
      }

      // Presence of these items is enough to mark a receipt request; their values are not read.
      doc.ReadReciept = nw.Note.HasItem("Disposition_Notification_To");
      doc.DeliveryReceipt = nw.Note.HasItem("Return_Receipt_To");

      //Categories
      doc.Categories = nw.Note.GetItemText("Categories");
      //Company
      doc.Company = nw.Note.GetItemText("Organization");

      doc.AppointmentData = GetAppointmentData(nw.Note);

      // MessageClassMapping decides which extra block is read from the note.
      if (doc.MessageClassMapping == MessageClassMappings.Group)
      {
        doc.GroupData = GetGroupData(nw.Note);
      }

      if (doc.MessageClassMapping == MessageClassMappings.Account)
      {
        doc.AccountData = GetAccountData(nw.Note);
      }

      if (doc.MessageClassMapping == MessageClassMappings.Rule)
      {
        doc.RuleData = GetRuleData(nw.Note);
      }

      if (doc.MessageClassMapping == MessageClassMappings.Task)
      {
        doc.TaskData = GetTaskData(nw.Note);
      }

      // Every note ends with a task status, "Not started" when none was read.
      if (string.IsNullOrEmpty(doc.TaskData.Status))
      {
        doc.TaskData.Status = "Not started";
      }

      if ((doc.MessageClassMapping == MessageClassMappings.Contact))
      {
        doc.ContactData = GetContactData(nw.Note);
      }

      SetAttachmentDisplayNames(doc, nw);

      // Notes without a subject get a new file title; a person note with a display name takes that
      // name as its subject first.
      if (doc.Subject == "[No Subject]")
      {
        if (doc.MessageClass.ToLower() == "person" && doc.ContactData.DisplayName.Length > 0)
        {
          doc.Subject = doc.ContactData.DisplayName;
        }
        doc.FileTitle = doc.Subject + ".lnd";
      }
    }

    /// <summary>
    /// Joins attachment file names with ";", taken from DXL attachment nodes when
    /// CanUseDxlForAttachments allows it and from formula names otherwise.
    /// </summary>
    private void SetAttachmentDisplayNames(DpsEmail doc, NoteWrapper nw)
    {
      if (!nw.HasAttachments)
      {
        return;
      }

      List<string> attachmentNames = new List<string>();

      if (CanUseDxlForAttachments(nw))
      {
        foreach (XmlNode attachmentNode in nw.AttachmentNodes)
        {
          attachmentNames.Add(NoteWrapper.FileNameFromAttachmentNode(attachmentNode));
        }
      }
      else
      {
        attachmentNames = nw.AttachmentFormulaNames.ToList();
      }

      doc.DisplayAttachments = string.Join(";", attachmentNames.ToArray());
    }

    /// <summary>
    /// Adds one MD5 per attachment to AttachmentMd5Hashes, deflating DXL nodes in memory or
    /// extracting each attachment to a temp file; a failure on one attachment is recorded as a
    /// HashingException and the others continue.
    /// </summary>
    private void HashAttachments(DpsEmail parent, NoteWrapper nw)
    {
      using (DefaultHashProvider hasher = new DefaultHashProvider())
      {
        // Both algorithms are computed, but only the MD5 of each attachment is stored; the one
        // hasher is reused and its Md5Hash read right after each call.
        hasher.Algos = HashAlgorithms.Md5 | HashAlgorithms.Sha1;

        if (CanUseDxlForAttachments(nw))
        {
          foreach (XmlNode attachmentNode in nw.AttachmentNodes)
          {
            try
            {
              Byte[] buffer = NsfItemExpander.DeflateAttachment(attachmentNode, nw);

              // Attachments that deflate to nothing are skipped without an error.
              if (buffer.IsNullOrEmpty())
              {
                continue;
              }

              hasher.HashBytes(buffer);

              parent.AttachmentMd5Hashes.Add(hasher.Md5Hash);
            }
            catch (Exception ex)
            {
              string reason = $"Failed to incorporate attachment ({NoteWrapper.FileNameFromAttachmentNode(attachmentNode)}) into the email hash. Reason: {ex.Message}";
              parent.Exceptions.Add(new HashingException(reason, ex));
            }
          }
        }
        else
        {
          foreach (string attachmentName in nw.AttachmentFormulaNames)
          {
            // Each attachment gets its own unique temp path, deleted in the finally block even
            // after a skip or failure.
            string extractedFile = Path.Combine(TempDirectory, GenerateUniqueFileName());
            try
            {
              NotesEmbeddedObject attachment = nw.Note.GetAttachment(attachmentName);
              if (!IsValidAttachment(attachment))
              {
                continue;
              }

              attachment.ExtractFile(extractedFile);

              // An extraction that silently writes no file is turned into an error so it is
              // recorded like any other failure.
              if (!File.Exists(extractedFile))
              {
                throw new FileNotFoundException("Extracted file not found");
              }

              hasher.HashFile(extractedFile);

              parent.AttachmentMd5Hashes.Add(hasher.Md5Hash);
            }
            catch (Exception ex)
            {
              string reason = $"Failed to incorporate attachment ({attachmentName}) into the email hash. Reason: {NormalizeExtractFileError(ex.Message)}";
              parent.Exceptions.Add(new HashingException(reason, ex));
            }
            finally
            {
              if (File.Exists(extractedFile))
              {
                File.Delete(extractedFile);
              }
            }
          }
        }
      }
    }

    internal static NotesDocument FindNotesDocument(NotesDatabase db, string locator)
    {
      if (locator.StartsWith("@notes:///", StringComparison.InvariantCultureIgnoreCase))
      {
        // This URL contains information which allows us to correctly position the database into a particular document.
        return ((IDatabase)db).GetDocumentByURL(locator, 0, false, "", "", "", "", "", false);
      }
      else
      {
        // This URL just contains the UNID (unique identifier) for the document.
        return db.GetDocumentByUNID(locator);
      }
    }

    /// <summary>
    /// Tries, in order, the text of the first usable body item, then DXL body content, then a text
    /// conversion of DXL HTML; whitespace-only results leave the email with empty content marked as
    /// not valid.
    /// </summary>
    internal static void SetContent(DpsEmail target, NotesDocument notesDoc, NoteWrapper dxl)
    {
      string html = "";
      string plainText = GetPlainTextFromBodyItem(GetNotesBodyItem(notesDoc));

      if (string.IsNullOrWhiteSpace(plainText))
      {
        GetContentFromDxl(dxl, out plainText, out html); //Check the DXL for content
      }

      //If we have html content, but no plain text (most likely because the message is big), try to convert the html to text
      if (string.IsNullOrWhiteSpace(plainText) && !string.IsNullOrWhiteSpace(html))
      {
        plainText = ConvertNotesHtmlToText(html);
      }

      // Null text is stored as an empty string.
      target.Content = plainText ?? "";

      if (string.IsNullOrWhiteSpace(target.Content))
      {
        target.Content = string.Empty;
        target.ContentSize = 0;
        target.HasValidContent = false;
      }
      else
      {
        target.HasValidContent = true;
      }
    }

    /// <summary>
    /// Returns rich text and other item text as is, plain text only when IsBodyTextComplete accepts
    /// it, and an empty string for HTML items or a null body, which makes SetContent fall back to
    /// DXL.
    /// </summary>
    internal static string GetPlainTextFromBodyItem(NotesItem body)
    {
      string plainText = "";
      if (body != null)
      {
        // Return this as the output string.
        if (body.type == IT_TYPE.RICHTEXT)
        {
          plainText = body.Text ?? string.Empty;
        }
        else if (body.type == IT_TYPE.Text)
        {
          if (IsBodyTextComplete(body))
          {
            plainText = body.Text ?? "";
          }
        }
        else if (body.type == IT_TYPE.HTML)
        {
          // NOTE: LotusScript doesn't consider any HTML to be text-only...  So even though the 'type' is HTML, we want to return an empty string.
          return "";
        }
        else
        {
          plainText = body.Text ?? string.Empty;
        }
      }
      return plainText;
    }

    /// <summary>
    /// Example: ValueLength 102 and text length 100 differ by 2, so the text counts as complete;
    /// 103 against 100 does not, and the body text is dropped.
    /// </summary>
    internal static bool IsBodyTextComplete(NotesItem body)
    {
      //For reasons unknown to me, occasionally Notes returns a truncated string for its body.
      //  Check to make sure things make sense
      if (body.type != IT_TYPE.Text)
      {
        return true; //It's okay to have incomplete rich text data
      }

      int actualLength = (body.Text ?? "").Length;

      if (body.ValueLength <= actualLength)
      {
        return true;
      }

      return Math.Abs(body.ValueLength - actualLength) <= 2;
    }

    /// <summary>
    /// Reads the nodes from GetContentNodes in order; each is classified as HTML or plain text, so
    /// a later node of the same kind replaces an earlier one.
    /// </summary>
    internal static void GetContentFromDxl(NoteWrapper dxl, out string plainText, out string html)
    {
      plainText = "";
      html = "";
      foreach (XmlNode node in GetContentNodes(dxl))
      {
        string name = node.Name.ToLower();
        string content = node.InnerText;

        if (name == "rawitemdata" || name == "compositedata")
        {
          // If the source node is compositedata or rawitemdata, we need to convert from base64 to UTF-8
          Byte[] bytes = Convert.FromBase64String(node.InnerText);
          // Process the file bytes to a string.
          content = Encoding.UTF8.GetString(bytes);
          // NUL characters from the decoded bytes are stripped so they do not end up in the text.
          content = content.Replace("\0", "");
        }

        // The node's text is checked for HTML markers; HTML is cleaned and decoded into html,
        // anything else is decoded into plainText.
        if (IsHtmlContent(content))
        {
          html = MailUtil.DecodeQuotedPrintable(PostProcessNotesHtml(content));
        }
        else
        {
          plainText = MailUtil.DecodeQuotedPrintable(content);
        }
      }
    }

    /// <summary>
    /// Runs two XPath queries over the DXL and keeps at most one node per query, the one with the
    /// longest inner text, so the result holds zero to two nodes: text or rich text first, then
    /// item data.
    /// </summary>
    private static IEnumerable<XmlNode> GetContentNodes(NoteWrapper dxl)
    {
      const String query1 = "/dxl:document/dxl:item[@name='Body']/dxl:text | /dxl:document/dxl:item[@name='$Body']/dxl:text | " +
                            "/dxl:document/dxl:item[@name='wBody']/dxl:text | /dxl:document/dxl:item[@name='rich_text']/dxl:richtext";

      const String query2 = "/dxl:document/dxl:item[@name='Body']/dxl:itemdata | /dxl:document/dxl:item[@name='$Body']/dxl:itemdata | " +
                            "/dxl:document/dxl:item[@name='wBody']/dxl:itemdata | " +
                            "/dxl:document/dxl:item[@name='Body']/dxl:rawitemdata | /dxl:document/dxl:item[@name='$Body']/dxl:rawitemdata | " + 
                            "/dxl:document/dxl:item[@name='wBody']/dxl:rawitemdata | " +
                            "/dxl:document/dxl:item[@name='Body']/dxl:richtext/dxl:compositedata | /dxl:document/dxl:item[@name='$Body']/dxl:richtext/dxl:compositedata | " +
                            "/dxl:document/dxl:item[@name='wBody']/dxl:richtext/dxl:compositedata";

      List<XmlNode> nodes = new List<XmlNode>();

      foreach (String query in new[] {query1, query2})
      {
        var contentNodes = dxl.QueryDxl(query);
        // A query with no matches adds nothing.
        if (contentNodes != null && contentNodes.Count > 0)
        {
          // When multiple nodes are returned we want the largest one
          XmlNode maxNode = null;
          foreach (XmlNode node in contentNodes)
          {
            if (maxNode == null)
            {
              maxNode = node;
            }
            else if (node.InnerText.Length > maxNode.InnerText.Length)
            {
              maxNode = node;
            }
          }
          nodes.Add(maxNode);
        }
      }

      return nodes;
    }

    /// <summary>
    /// Checks only the first 4096 characters for any of the listed markers, case-insensitively;
    /// e.g. a "&lt;div&gt;" first seen at character 5000 is not found and the text counts as plain.
    /// </summary>
    internal static bool IsHtmlContent(string content)
    {
      if (string.IsNullOrWhiteSpace(content))
      {
        return false;
      }

      //Store 4K of the message locally, we only care about the first 4K.
      string check = (content.Length > 4096) ? content.Substring(0, 4096) : content;

      foreach (string tag in new[] { "<HTML", "<!DOCTYPE HTML", "<br>", "<font size=", "<div style=", "<div>", "<strong>", "<a href=", "<p style=", "<img src=" })
      {
        if (check.IndexOf(tag, StringComparison.OrdinalIgnoreCase) != -1)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Removes the title tag and then a leading temp-file path line before the HTML is decoded.
    /// </summary>
    internal static string PostProcessNotesHtml(string html)
    {
      html = MailUtil.RemoveTitleTagFromHtml(html);
      html = RemoveExchangePrefixLineFromHtml(html);

      return html;
    }

    /// <summary>
    /// Renders HTML to plain text with the dtSearch converter, in memory; the options are saved
    /// before the converter runs.
    /// </summary>
    private static String ConvertNotesHtmlToText(String html)
    {
      using (Options options = new Options())
      using (FileConverter fvc = new FileConverter())
      {
        options.FieldFlags = (FieldFlags)0x603;
        options.Save();

        // Convert files to a string, no index request
        fvc.InputTypeId = 226;
        fvc.OutputToString = true;
        fvc.OutputStringMaxSize = 0; // Unlimited
        fvc.InputBytes = Encoding.UTF8.GetBytes(html);
        fvc.OutputFormat = (OutputFormats)238;
        fvc.Execute();

        return fvc.OutputString;
      }
    }

    /// <summary>
    /// Looks only in the first 260 characters for a line ending in "\Temp\msgtxt.tmp" and returns
    /// the text after that line.
    /// </summary>
    private static string RemoveExchangePrefixLineFromHtml(string html)
    {
      string htmlPrefix = "";
      if (html.Length > 260)
      {
        htmlPrefix = html.Substring(0, 260);
      }
      else
      {
        htmlPrefix = html;
      }

      // "\r\n" is tried before "\r" so a CRLF ending is cut whole instead of leaving a stray "\n".
      foreach (string newLine in new[] { "\r\n", "\n", "\r" })
      {
        int index = htmlPrefix.IndexOf("\\Temp\\msgtxt.tmp" + newLine);

        // Example: "C:\Temp\msgtxt.tmp\r\n<html>" finds the path at index 2 and returns from 2 +
        // 16 + 2 = 20, i.e. "<html>"; a match at index 0 is left in place.
        if (index > 0)
        {
          return (html.Substring(index + @"\Temp\msgtxt.tmp".Length + newLine.Length));
        }
      }

      return html;
    }

    /// <summary>
    /// Checked in this order; the first item that exists, is not HTML and has non-blank text is the
    /// body.
    /// </summary>
    private static readonly String[] BodyFields = { "Body", "$Body", "wBody", "StatusUpdate" };

    /// <summary>
    /// Returns null when no field in BodyFields qualifies, which makes SetContent fall back to the
    /// DXL.
    /// </summary>
    internal static NotesItem GetNotesBodyItem(NotesDocument doc)
    {
      NotesItem body = null;

      foreach (String bodyField in BodyFields)
      {
        if (!doc.HasItem(bodyField))
        {
          continue;
        }

        NotesItem notesItem = doc.GetFirstItem(bodyField);

        if (notesItem.type == IT_TYPE.HTML)
        {
          continue;
        }

        String text = "";

        try
        {
          // An item whose text cannot be read is skipped rather than failing the note.
          text = notesItem.Text;
        }
        catch
        {
          continue;
        }

        if (string.IsNullOrWhiteSpace(text))
        {
          continue;
        }

        body = notesItem;
        break;
      }

      return body;
    }

    /// <summary>
    /// Office and home addresses are joined from their parts with blank parts left out; the mail
    /// address is normalized through CreateAddressEntry.
    /// </summary>
    internal static Contact GetContactData(NotesDocument note)
    {
      var contact = new Contact
      {
        DisplayName = note.GetItemText("FullName"),
        JobTitle = note.GetItemText("JobTitle"),
        DepartmentName = note.GetItemText("Department"),
        ManagerName = note.GetItemText("Manager"),
        OfficeLocation = note.GetItemText("Location"),
        BusinessHomePage = note.GetItemText("WebSite"),
        BusinessAddress = GetLongAddress(note.GetItemText("OfficeStreetAddress"), note.GetItemText("OfficeCity"), note.GetItemText("OfficeState"), note.GetItemText("OfficeZIP"), note.GetItemText("OfficeCountry")),
        HomeAddress = GetLongAddress(note.GetItemText("StreetAddress"), note.GetItemText("City"), note.GetItemText("State"), note.GetItemText("Zip"), note.GetItemText("country")),
        BusinessPhone = note.GetItemText("OfficePhoneNumber"),
        HomePhone = note.GetItemText("PhoneNumber"),
        CellularPhone = note.GetItemText("CellPhoneNumber"),
        BusinessFax = note.GetItemText("OfficeFAXPhoneNumber"),
        HomeFax = note.GetItemText("HomeFAXPhoneNumber"),
      };
      String mailAddress = note.GetItemText("MailAddress");
      contact.ContactEmail = !string.IsNullOrWhiteSpace(mailAddress) ? CreateAddressEntry(mailAddress).ToString() : String.Empty;

      return contact;
    }

    /// <summary>
    /// IsTaskCompleted is true only when DueState maps to "Complete", i.e. the code "9".
    /// </summary>
    internal static Task GetTaskData(NotesDocument note)
    {
      var task = new Task()
      {
        Status = GetTaskStatusString(note.GetItemText("DueState")),
        Priority = GetTaskPriorityString(note.GetItemText("Importance")),
        TaskType = GetTaskTypeString(note.GetItemText("TaskType")),
      };

      task.IsTaskCompleted = (task.Status.CompareTo("Complete") == 0);
      task.DueDate = GetTimestamp(note, "DueDate");
      task.StartDate = GetTimestamp(note, "STARTDATETIME");
      task.CompletedDate = GetTimestamp(note, "CompletedDateTime");

      return task;
    }

    /// <summary>
    /// Rule fields are copied as raw item text.
    /// </summary>
    internal static Rule GetRuleData(NotesDocument note)
    {
      return new Rule()
      {
        IsEnabled = note.GetItemText("Enable"),
        Conditions = note.GetItemText("ConditionList"),
        Actions = note.GetItemText("ActionList"),
        Exceptions = note.GetItemText("ExceptionList"),
      };
    }

    internal static Account GetAccountData(NotesDocument note)
    {
      return new Account()
      {
        Author = note.GetItemText("AccountAuthor"),
        Name = note.GetItemText("AccountName"),
        Server = note.GetItemText("AccountServer"),
        LoginName = note.GetItemText("AccountLoginName"),
        Protocol = note.GetItemText("AccountProtocol"),
      };
    }

    internal static Group GetGroupData(NotesDocument note)
    {
      return new Group()
      {
        ListName = note.GetItemText("ListName"),
        GroupType = GetGroupTypeString(note.GetItemText("GroupType")),
        ListDescription = note.GetItemText("ListDescription"),
        ListOwner = note.GetItemText("ListOwner"),
      };
    }

    /// <summary>
    /// Builds the appointment from the chair, location, start and end times, type and notice type,
    /// plus three attendee lists.
    /// </summary>
    internal static Appointment GetAppointmentData(NotesDocument note)
    {
      Appointment appointment = new Appointment
      {
        Organizer = CreateAddressEntry(note.GetItemText("Chair")),
        Location = note.GetItemText("Location"),
        StartTime = GetTimestamp(note, "STARTDATETIME"),
        EndTime = GetTimestamp(note, "ENDDATETIME"),
        AppointmentType = GetAppointmentTypeString(note.GetItemText("AppointmentType"))
      };

      var meetingStatus = note.GetItemText("NoticeType");
      appointment.MeetingStatus = GetNoticeTypeString(meetingStatus);

      appointment.Required = GetAddressEntryList(note, "REQUIREDATTENDEES");
      appointment.Optional = GetAddressEntryList(note, "OPTIONALATTENDEES");
      appointment.Resources = GetAddressEntryList(note, "Resources");

      return appointment;
    }

    /// <summary>
    /// Blank input gives an empty string; codes outside 0 to 4 are returned inside a labelled text.
    /// </summary>
    internal static string GetAppointmentTypeString(string apptType)
    {
      if (string.IsNullOrWhiteSpace(apptType))
      {
        return "";
      }

      if (apptType == "0")
        return "Appointment";
      if (apptType == "1")
        return "Anniversary";
      if (apptType == "2")
        return "All Day Event";
      if (apptType == "3")
        return "Meeting";
      if (apptType == "4")
        return "Reminder";

      // Shouldn't get here!
      return string.Format("Unkown Appointment Type ({0})", apptType);
    }

    internal static string GetNoticeTypeString(string noticeType)
    {
      // Uppercased first, so "a" and "A" both map to "Invitation Accepted".
      noticeType = noticeType.ToUpper();

      if (string.IsNullOrWhiteSpace(noticeType))
      {
        return "";
      }

      if (noticeType == "A")
        return "Invitation Accepted";
      if (noticeType == "B")
        return "Counter Proposal Accepted";
      if (noticeType == "C")
        return "Cancelled";
      if (noticeType == "D")
        return "Delegating Request (To Chair)";
      if (noticeType == "E")
        return "Update";
      if (noticeType == "F")
        return "Completed Request";
      if (noticeType == "H")
        return "Deleting Event";
      if (noticeType == "I")
        return "Invitation";
      if (noticeType == "J")
        return "Counter Proposal Declined";
      if (noticeType == "K")
        return "Update (All Invitees)";
      if (noticeType == "L")
        return "Delegating Request (To Delegee)";
      if (noticeType == "N")
        return "Confirmed (By Chair)";
      if (noticeType == "P")
        return "Invitation Accepted (Tentative)";
      if (noticeType == "R")
        return "Invitation Declined";
      if (noticeType == "S")
        return "Status Update (From Chair)";
      if (noticeType == "T")
        return "Counter Proposal";
      if (noticeType == "U")
        return "Change";
      if (noticeType == "W")
        return "Waiting For Reply";
      if (noticeType == "Y")
        return "Remove Room/Resources";

      // Shouldn't get here!
      return String.Format("Unknown Notice Type ({0})", noticeType);
    }

    /// <summary>
    /// Same pattern as the other mappers: blank gives empty, unknown codes are echoed in the text.
    /// </summary>
    internal static string GetGroupTypeString(string groupType)
    {
      if (string.IsNullOrWhiteSpace(groupType))
      {
        return "";
      }

      if (groupType == "0")
        return "Multi-Purpose (0)";
      if (groupType == "1")
        return "Mail Only (1)";
      if (groupType == "2")
        return "Access Control List (2)";
      if (groupType == "3")
        return "Deny List Only (3)";
      if (groupType == "4")
        return "Servers Only (4)";

      // Shouldn't get here!
      return string.Format("Unkown ({0})", groupType);
    }

    internal static string GetTaskStatusString(string taskState)
    {
      // Only null or empty give ""; a whitespace code falls through to the unknown-state text.
      if (string.IsNullOrEmpty(taskState))
      {
        return "";
      }

      if (taskState == "0")
        return "Overdue";
      if (taskState == "1")
        return "In progress";
      if (taskState == "2")
        return "Not started";
      if (taskState == "9")
        return "Complete";

      // Shouldn't get here!
      return string.Format("Unknown Task State ({0})", taskState);
    }

    internal static string GetTaskPriorityString(string taskPriority)
    {
      if (string.IsNullOrEmpty(taskPriority))
      {
        return "";
      }

      if (taskPriority == "1")
        return "High";
      if (taskPriority == "2")
        return "Medium";
      if (taskPriority == "3")
        return "Low";

      // Shouldn't get here!
      return string.Format("Unkown Task Priority ({0})", taskPriority);
    }

    /// <summary>
    /// Any non-empty value other than "1" is reported as a plain task.
    /// </summary>
    internal static string GetTaskTypeString(string taskType)
    {
      if (string.IsNullOrEmpty(taskType))
      {
        return "";
      }

      if (taskType == "1")
      {
        return "To Do Item";
      }

      return "Task";
    }

    /// <summary>
    /// Example: "2" gives 2; "abc" fails to parse and "0" parses to 0, and both become 1.
    /// </summary>
    internal static int GetImportance(NotesDocument note)
    {
      var importanceText = note.GetItemText("Importance");
      int importance = 0;
      int.TryParse(importanceText, out importance);
      if (importance == 0)
      {
        importance = 1; //Normal
      }
      return importance;
    }

    /// <summary>
    /// Returns the Form text, suffixed with a type name for appointments, notices and to-do tasks;
    /// e.g. Form "Appointment" with AppointmentType "3" gives "Appointment,Meeting", while an
    /// unknown code leaves the form unchanged.
    /// </summary>
    internal static string GetMessageClass(NotesDocument note)
    {
      var formType = note.GetItemText("Form");
      if (string.IsNullOrWhiteSpace(formType))
      {
        return formType;
      }
      var formLower = formType.ToLower();

      if (formLower == "appointment" || formLower == "notice")
      {
        string item = note.GetItemText("AppointmentType");
        if (!string.IsNullOrWhiteSpace(item))
        {
          switch (item)
          {
            case "0":
              formType += ",Appointment";
              break;
            case "1":
              formType += ",Anniversary";
              break;
            case "2":
              formType += ",All Day Event";
              break;
            case "3":
              formType += ",Meeting";
              break;
            case "4":
              formType += ",Reminder";
              break;
          }
        }
      }
      else if (formLower == "task" && (note.GetItemText("TaskType") == "1"))
      {
        formType += ",To Do Item";
      }
      return formType;
    }

    /// <summary>
    /// Example: ("Main St", "", "Springfield") gives "Main St Springfield".
    /// </summary>
    private static string GetLongAddress(params string[] columns)
    {
      return string.Join(" ", columns.Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>
    /// A missing item gives an empty list; each value of a multi-value item becomes one entry.
    /// </summary>
    private static AddressEntryList GetAddressEntryList(NotesDocument note, String entryName)
    {
      var retList = new AddressEntryList();

      if (!note.HasItem(entryName))
      {
        return retList;
      }

      object[] strList = note.GetItemValue(entryName);
      if (strList != null)
      {
        for (int i = 0; i < strList.Length; i++)
        {
          retList.Add(CreateAddressEntry(Convert.ToString(strList[i])));
        }
      }
      return retList;
    }

    /// <summary>
    /// Copies the parsed sender into a FromAddressEntry.
    /// </summary>
    private static FromAddressEntry GetFromAddressEntry(NotesDocument note)
    {
      var from = CreateAddressEntry(note.GetItemText("From"));
      var retVal = new FromAddressEntry
      {
        DisplayName = from.DisplayName,
        SmtpAdress = from.SmtpAdress,
        X400Address = from.X400Address,
      };

      return retVal;
    }

    /// <summary>
    /// X.400 text is tested first; SMTP text that cannot be split into name and address, and text
    /// of any other form, is stored whole as the SMTP address.
    /// </summary>
    private static AddressEntry CreateAddressEntry(string val)
    {
      var retVal = new AddressEntry();
      string smtpAddress = string.Empty;
      string displayName = string.Empty;

      if (MailUtil.IsX400(val))
      {
        retVal.X400Address = val;
        if (MailUtil.TryParseX400DisplayName(val, out displayName))
        {
          retVal.DisplayName = displayName;
        }
      }
      else if (MailUtil.IsSmtp(val))
      {
        if (MailUtil.TryParseSmtp(val, out displayName, out smtpAddress))
        {
          retVal.SmtpAdress = smtpAddress;
          retVal.DisplayName = displayName;
        }
        else
        {
          retVal.SmtpAdress = val;
        }
      }
      else
      {
        retVal.SmtpAdress = val;
      }
      return retVal;
    }

    /// <summary>
    /// Reads a date item's text, takes only the first of any ';'-separated values and returns it in
    /// UTC, or default(DateTime) when it cannot be parsed.
    /// </summary>
    private static DateTime GetTimestamp(NotesDocument note, String field)
    {

      string val = note.GetItemText(field);
      if (val.Contains(';'))
      {
        val = val.Split(';').First();
      }

      DateTime temp;
      if (DateTime.TryParse(val, null, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out temp))
      {
    	// A value with a time but no date parses onto the first day of year 1 and is dropped, the
    	// default DateTime being returned instead; any real date, today's included, is kept.
    	if (temp.Date != DateTime.MinValue)
    	{
    		// A parsed value without a time zone is treated as local time by ToUniversalTime.
    		return temp.ToUniversalTime();
    	}
      }
      return new DateTime();
    }

    #endregion Static Methods
  }

  #endregion Class: NsfExpander
}
