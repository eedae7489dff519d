/*
 * Writes one exported item into the case as a document record, either creating a new record or
 * overwriting an existing one, and also handles the simpler error-record paths. Create and Update
 * both fill the record's fields through PopulateIxvaroFields, save it, and store its Id in the doc
 * info cache keyed by EdaId. They then run PopulateDataAndFiles, which links attachments to their
 * parent, moves the native, text and TIFF files in, adds pages and saves again. Attachment linking
 * needs the parent in the cache, which EnsureParentInfoIsCached fills on demand from the case. The
 * factory hands the same cache to the export document creator, so entries written here are visible
 * there too.
 */
using IXVARO.Eda.Models.CaseModels;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.EdSources;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.Pages;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Util;
using System.Security.Cryptography;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroDocumentManager : IIxvaroDocumentManager
    {
        private readonly IDirectFileManager _directFileManager;
        private readonly EdSession _edSession;
        private readonly IIxvaroDocumentManagerIxvaroCase _ixvaroDocumentManagerIxvaroCase;
        private readonly IIxvaroCustodianManager _ixvaroCustodianManager;
        /// <summary>
        /// Maps an EdaId to the case Id, record path and folder name of documents written or looked
        /// up so far; attachment linking reads parent Ids from it.
        /// </summary>
        private readonly IIxvaroDocInfoCache _ixvaroDocInfoCache;
        private readonly IIxvaroVolumeManager _ixvaroVolumeManager;
        /// <summary>
        /// Only DirectExportVersion is read in this class, to choose whether the filename
        /// placeholder is rewritten.
        /// </summary>
        private readonly IxvaroDocumentWriterConfig _writerConfig;

        public IxvaroDocumentManager(
            IIxvaroDocumentManagerIxvaroCase ixvaroDocumentManagerIxvaroCase,
            IIxvaroCustodianManager ixvaroCustodianManager,
            IIxvaroDocInfoCache ixvaroDocInfoCache,
            IDirectFileManager directFileManager,
            EdSession edSession,
            IIxvaroVolumeManager ixvaroVolumeManager,
            IxvaroDocumentWriterConfig writerConfig)
        {
            _ixvaroDocumentManagerIxvaroCase = ixvaroDocumentManagerIxvaroCase;
            _ixvaroCustodianManager = ixvaroCustodianManager;
            _ixvaroDocInfoCache = ixvaroDocInfoCache;
            _directFileManager = directFileManager;
            _edSession = edSession;
            _ixvaroVolumeManager = ixvaroVolumeManager;
            _writerConfig = writerConfig;
        }

        /// <summary>
        /// Overwrite path for a document already in the case. Throws if the EdaId has no case
        /// record, because GetIxvaroId is called before anything else.
        /// </summary>
        public void Update(IxvaroExportDocument ixvaroExportDocument)
        {
            int ixvaroId = GetIxvaroId(ixvaroExportDocument.EdaId);
            // The existing record is loaded so its current values, such as a positive DocOrder or
            // an earlier ErrorMessage, are seen by the population steps that follow.
            ConcreteIxvaroDocument concreteDocument = _ixvaroDocumentManagerIxvaroCase.GetDocument(ixvaroId);

            // When only dup data is to be refreshed, the rest of the overwrite path, including
            // field reset, file moves and page changes, is skipped.
            if (ReExportDupData(ixvaroExportDocument, concreteDocument))
            {
                return;
            }

            // Must run before PopulateIxvaroFields. It clears extended properties and tags, so
            // running it afterwards would wipe the values just written.
            ResetFilesAndFields(ixvaroExportDocument, concreteDocument);

            PopulateIxvaroFields(ixvaroExportDocument, concreteDocument);
            // Re-caches this document under its EdaId; the loaded record supplies both the Id and
            // the path and folder, since there is no separate new-document object on this path.
            CacheDocInfo(concreteDocument, concreteDocument, ixvaroExportDocument.EdaId);

            PopulateDataAndFiles(ixvaroExportDocument, concreteDocument);
        }

        private bool ReExportDupData(IxvaroExportDocument ixvaroExportDocument, ConcreteIxvaroDocument concreteDocument)
        {
            if (!ixvaroExportDocument.ReExportDupData)
            {
                return false;
            }

            PopulateDupFields(ixvaroExportDocument, concreteDocument);
            CacheDocInfo(concreteDocument, concreteDocument, ixvaroExportDocument.EdaId);
            // The record is saved before the staged native, text and TIFF files below are deleted;
            // on this path none of them are moved into the case.
            _ixvaroDocumentManagerIxvaroCase.Update(concreteDocument);

            (ixvaroExportDocument.NativeFile?.FilePath).TryDelete();
            (ixvaroExportDocument.TextFile?.FilePath).TryDelete();
            (ixvaroExportDocument.TiffFile?.FilePath).TryDelete();

            return true;
        }

        public int GetIxvaroId(int edaId)
        {
            // Resolves through the case's EdaId lookup; for a new record this only works after
            // Create has added its lookup entry.
            return _ixvaroDocumentManagerIxvaroCase.GetIxvaroId(edaId);
        }

        /// <summary>
        /// Path for a new record. The EdaId lookup and the cache are filled before
        /// PopulateDataAndFiles, because attaching and a later GetIxvaroId both rely on them.
        /// </summary>
        public void Create(IxvaroExportDocument ixvaroExportDocument)
        {
            // The unsaved document is built with all metadata fields filled, so the first insert
            // already carries them; the case assigns the Id during Create.
            IxvaroDocument ixvaroDoc = CreateIxvaroDocument(ixvaroExportDocument);
            ConcreteIxvaroDocument concreteDocument = _ixvaroDocumentManagerIxvaroCase.Create(ixvaroDoc);

            _ixvaroDocumentManagerIxvaroCase.AddEdaIdLookup(ixvaroExportDocument.EdaId, concreteDocument.Id);
            CacheDocInfo(concreteDocument, ixvaroDoc, ixvaroExportDocument.EdaId);

            PopulateDataAndFiles(ixvaroExportDocument, concreteDocument);
        }

        public void CreateErrorDoc(IxvaroExportDocument ixvaroExportDocument)
        {
            // An error record carries only identity and folder fields and the error message;
            // custodian, files, pages and volume are never set, because PopulateDataAndFiles is
            // not called here.
            IxvaroDocument ixvaroDoc = CreateIxvaroErrorDocument(ixvaroExportDocument);
            ConcreteIxvaroDocument concreteDocument = _ixvaroDocumentManagerIxvaroCase.Create(ixvaroDoc);

            _ixvaroDocumentManagerIxvaroCase.AddEdaIdLookup(ixvaroExportDocument.EdaId, concreteDocument.Id);
            CacheDocInfo(concreteDocument, ixvaroDoc, ixvaroExportDocument.EdaId);
            // Attachment linking still runs, so an errored attachment is placed under its parent
            // like any other, and it throws if the parent is in neither the cache nor the case.
            PopulateAttachmentFields(ixvaroExportDocument, concreteDocument);
        }

        public void UpdateErrorDoc(IxvaroExportDocument ixvaroExportDocument)
        {
            int ixvaroId = GetIxvaroId(ixvaroExportDocument.EdaId);
            // Only the error message of the existing record changes; its other fields, files and
            // cache entry are left alone.
            _ixvaroDocumentManagerIxvaroCase.UpdateError(ixvaroId, ixvaroExportDocument.ErrorMessage);
        }

        private void PopulateDataAndFiles(IxvaroExportDocument ixvaroExportDocument, ConcreteIxvaroDocument concreteDocument)
        {
            // The custodian name is mapped through the custodian manager rather than copied from
            // the export document.
            concreteDocument.Custodian = _ixvaroCustodianManager.GetIxvaroCustodianName(ixvaroExportDocument.CustodianName);
            concreteDocument.SetTimeZoneId(ixvaroExportDocument.TimeZoneInfo);

            // Attachment linking runs first, so if the parent cannot be found the exception stops
            // the method before any file is moved or the record is saved.
            PopulateAttachmentFields(ixvaroExportDocument, concreteDocument);
            PopulateFilesAndFileInfo(ixvaroExportDocument, concreteDocument);
            // A missing TIFF, or one with zero pages, leaves the document with no pages and the
            // default volume set in PopulateIxvaroFields.
            if ((ixvaroExportDocument.TiffFile?.PageCount ?? 0) > 0)
            {
                // Adds PageCount pages that all point at the one TIFF path; for example, a 12-page
                // TIFF gives 12 pages referencing that single file.
                concreteDocument.Pages.AddPages(
                    ixvaroExportDocument.TiffFile.PageCount,
                    new List<string>() { ixvaroExportDocument.TiffFile.FilePath },
                    true,
                    Page.Source.Imported
                );

                // The volume is recomputed from the image archive directory only when pages were
                // added, replacing the default volume set earlier.
                PopulateVolume(concreteDocument);
            }
            else
            {
                concreteDocument.Pages = null;
            }
            // One save covers the fields, file info and pages set in memory above.
            _ixvaroDocumentManagerIxvaroCase.Update(concreteDocument, true);

            // The TIFF is moved only after the record has been saved with its pages and volume.
            MoveTiffFile(ixvaroExportDocument, concreteDocument);
        }

        public void UpdateEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap)
        {
            _ixvaroDocumentManagerIxvaroCase.UpdateEdaIdLookup(edaIds, edaCaseGuid, edaDelDocMap);
        }

        public bool DocumentExists(int edaId)
        {
            return _ixvaroDocumentManagerIxvaroCase.DocumentExists(edaId);
        }

        private IxvaroDocument CreateIxvaroDocument(IxvaroExportDocument ixvaroExportDoc)
        {
            // Only the record path comes from here; every other field is set by
            // PopulateIxvaroFields.
            var ixvaroDoc = _ixvaroDocumentManagerIxvaroCase.NewDocument(ixvaroExportDoc.RecordPath);
            PopulateIxvaroFields(ixvaroExportDoc, ixvaroDoc);
            return ixvaroDoc;
        }

        /// <summary>
        /// Internal Only!
        /// Creates a IxvaroDocument using known GUID and EdaId.
        /// </summary>
        private IxvaroDocument CreateIxvaroErrorDocument(IxvaroExportDocument ixvaroExportDoc)
        {
            var ixvaroDoc = _ixvaroDocumentManagerIxvaroCase.NewDocument(ixvaroExportDoc.RecordPath);

            ixvaroDoc.DocID = ixvaroExportDoc.DocID;
            ixvaroDoc.DocOrder = ixvaroExportDoc.DocOrder;
            ixvaroDoc.EdaId = ixvaroExportDoc.EdaId;
            ixvaroDoc._GUID = ixvaroExportDoc.GUID.ToString().ToUpper();          //Despite what the prop name is, the value is capitalized.
            ixvaroDoc.EdSession = _edSession;
            ixvaroDoc.EdFolder = ixvaroExportDoc.EdFolder;
            ixvaroDoc.DocExt = ixvaroExportDoc.DocExt;
            ixvaroDoc.OcrStatus = "N";                                        //Don't save any of the file properties because they could be invalid.
            ixvaroDoc.ErrorMessage = ixvaroExportDoc.ErrorMessage;

            return ixvaroDoc;
        }

        private void PopulateIxvaroFields(IxvaroExportDocument ixvaroExportDoc, IxvaroDocument ixvaroDoc)
        {
            // A record that already has a positive DocOrder keeps it, so on the Update path the
            // stored order survives; a value of zero or less is replaced by the export's DocOrder.
            if (ixvaroDoc.DocOrder <= 0)
            {
                ixvaroDoc.DocOrder = ixvaroExportDoc.DocOrder;
            }

            // Each call resets the volume to the default; PopulateVolume replaces it later only
            // when TIFF pages are added.
            ixvaroDoc.Volume = _ixvaroVolumeManager.GetDefaultVolume();

            ixvaroDoc.ApplicationName = ixvaroExportDoc.ApplicationName;
            ixvaroDoc.AppointmentEnd = ixvaroExportDoc.AppointmentEnd;
            ixvaroDoc.AppointmentStart = ixvaroExportDoc.AppointmentStart;
            ixvaroDoc.Author = ixvaroExportDoc.Author;
            ixvaroDoc.Bcc = ixvaroExportDoc.Bcc;
            ixvaroDoc.Categories = ixvaroExportDoc.Categories;
            ixvaroDoc.Cc = ixvaroExportDoc.Cc;
            ixvaroDoc.Comments = ixvaroExportDoc.Comments;
            ixvaroDoc.Conversation = ixvaroExportDoc.Conversation;
            ixvaroDoc.ConversationIndex = ixvaroExportDoc.ConversationIndex;
            ixvaroDoc.DateLowerBound = ixvaroExportDoc.DateLowerBound;
            ixvaroDoc.DateUpperBound = ixvaroExportDoc.DateUpperBound;
            ixvaroDoc.DateSource = ixvaroExportDoc.DateSource;
            ixvaroDoc.DelivReceipt = ixvaroExportDoc.DelivReceipt;
            ixvaroDoc.DocExt = ixvaroExportDoc.DocExt;
            ixvaroDoc.OrigExt = ixvaroExportDoc.OrigExt;
            ixvaroDoc.SuspectExt = ixvaroExportDoc.IsSuspectExt;
            ixvaroDoc.DocID = ixvaroExportDoc.DocID;
            ixvaroDoc._DocCat = ixvaroExportDoc.DocCat;
            ixvaroDoc.EdaId = ixvaroExportDoc.EdaId;
            ixvaroDoc._GUID = ixvaroExportDoc.GUID.ToString().ToUpper();          //Despite what the prop name is, the value is capitalized.
            ixvaroDoc.EdFolder = ixvaroExportDoc.EdFolder;
            ixvaroDoc.EMailClient = ixvaroExportDoc.EMailClient;
            ixvaroDoc.EmailSubject = ixvaroExportDoc.EmailSubject;
            ixvaroDoc.EntryId = ixvaroExportDoc.EntryId;
            ixvaroDoc.FileCreated = ixvaroExportDoc.FileCreated;
            ixvaroDoc.FileDescription = ixvaroExportDoc.FileDescription;
            // From DirectExportVersion 2 upward the placeholder is rewritten, so "[No
            // Subject].msg" becomes "(No Subject/Filename).msg"; at version 1 or lower the name is
            // kept as exported.
            ixvaroDoc.Filename = _writerConfig.DirectExportVersion > 1 ? ixvaroExportDoc.Filename.Replace("[No Subject]", "(No Subject/Filename)") : ixvaroExportDoc.Filename;
            ixvaroDoc.Filesize = (int?)ixvaroExportDoc.Filesize;
            ixvaroDoc.FileType = ixvaroExportDoc.FileType;
            ixvaroDoc.From = ixvaroExportDoc.From;
            ixvaroDoc.FromDomain = ixvaroExportDoc.FromDomain;
            // Both flags become null when there is no TIFF; they are set again in the TIFF block
            // below when the file exists.
            ixvaroDoc.HasAnnotations = ixvaroExportDoc.TiffFile?.HasAnnotations;
            ixvaroDoc.HasRedaction = ixvaroExportDoc.TiffFile?.HasRedaction;
            ixvaroDoc.HasExtProps = ixvaroExportDoc.HasExtProps;
            ixvaroDoc.HiddenText = ixvaroExportDoc.HasHiddenText;
            ixvaroDoc.Headers = ixvaroExportDoc.Headers;
            ixvaroDoc.Importance = ixvaroExportDoc.Importance;
            ixvaroDoc.ImportStation = ixvaroExportDoc.ImportStation;
            ixvaroDoc.ImportSetId = ixvaroExportDoc.ImportSessionId;
            ixvaroDoc.InReplyToId = ixvaroExportDoc.InReplyToId;
            ixvaroDoc.IntMsgId = ixvaroExportDoc.IntMsgId;
            ixvaroDoc.Keywords = ixvaroExportDoc.Keywords;
            ixvaroDoc.Language = ixvaroExportDoc.Language;
            ixvaroDoc.LastAccessed = ixvaroExportDoc.LastAccessed;
            ixvaroDoc.LastAuthor = ixvaroExportDoc.LastAuthor;
            ixvaroDoc.LastModified = ixvaroExportDoc.LastModified;
            ixvaroDoc.LastPrinted = ixvaroExportDoc.LastPrinted;
            ixvaroDoc.MsgClass = ixvaroExportDoc.MsgClass;
            ixvaroDoc.Organization = ixvaroExportDoc.Organization;
            ixvaroDoc.PsArcX = (byte)ixvaroExportDoc.PsArcX;
            ixvaroDoc.PsAttX = (byte)ixvaroExportDoc.PsAttX;
            ixvaroDoc.PsOleX = (byte)ixvaroExportDoc.PsOleX;
            ixvaroDoc.ReadReceipt = ixvaroExportDoc.ReadReceipt;
            ixvaroDoc.Received = ixvaroExportDoc.Received;
            ixvaroDoc.Revision = ixvaroExportDoc.Revision;
            ixvaroDoc.Sensitivity = ixvaroExportDoc.Sensitivity;
            ixvaroDoc.Sent = ixvaroExportDoc.Sent;
            ixvaroDoc.SourceFile = ixvaroExportDoc.SourceFile;
            ixvaroDoc.Subject = ixvaroExportDoc.Subject;
            ixvaroDoc.SuspectOLE = ixvaroExportDoc.SuspectOLE;
            ixvaroDoc.ThreadId = ixvaroExportDoc.ThreadId;
            ixvaroDoc.Title = ixvaroExportDoc.Title;
            ixvaroDoc.To = ixvaroExportDoc.To;
            ixvaroDoc.Unread = ixvaroExportDoc.Unread;
            ixvaroDoc.Password = ixvaroExportDoc.Password;
            ixvaroDoc.CommunicationType = ixvaroExportDoc.CommunicationType;
            ixvaroDoc.Imei = ixvaroExportDoc.Imei;
            ixvaroDoc.DailyThreadId = ixvaroExportDoc.DailyThreadId;
            ixvaroDoc.MasterThreadId = ixvaroExportDoc.MasterThreadId;
            ixvaroDoc.ContactFrom = ixvaroExportDoc.ContactFrom;
            ixvaroDoc.ContactTo = ixvaroExportDoc.ContactTo;
            ixvaroDoc.CallDuration = ixvaroExportDoc.CallDuration;
            ixvaroDoc.SourcePhoneNumbers = ixvaroExportDoc.SourcePhoneNumbers;
            ixvaroDoc.CommunicationStatus = ixvaroExportDoc.CommunicationStatus;
            ixvaroDoc.MsgDeleted = ixvaroExportDoc.MsgDeleted;

            // The session is the one passed to the constructor and is the same for every document;
            // the source is looked up by the export document's EdSourceId.
            ixvaroDoc.EdSession = _edSession;
            ixvaroDoc.EdSource = _ixvaroDocumentManagerIxvaroCase.GetSource(ixvaroExportDoc.EdSourceId);

            // Dup fields are written here on every full create or update, and separately by
            // ReExportDupData on dup-only refreshes.
            PopulateDupFields(ixvaroExportDoc, ixvaroDoc);

            // Keep old error message, if existing, to show in UI after export - VELMELIA-5702
            if (!string.IsNullOrWhiteSpace(ixvaroDoc.ErrorMessage) && ixvaroDoc.ErrorMessage != ixvaroExportDoc.ErrorMessage)
            {
                // Example: the record holds "A", the previous message is empty and the new message
                // is "B", so the previous becomes "A"; on a later run with "B" stored and "C" new,
                // the previous becomes "A", a newline, then "B". An identical repeated message is
                // not appended.
                ixvaroDoc.PreviousErrorMessage = string.IsNullOrWhiteSpace(ixvaroDoc.PreviousErrorMessage) ? 
                                              ixvaroDoc.ErrorMessage : 
                                              ixvaroDoc.PreviousErrorMessage + Environment.NewLine + ixvaroDoc.ErrorMessage;
            }

            ixvaroDoc.ErrorMessage = ixvaroExportDoc.ErrorMessage;

            // Allow the option for more granular detail into tiffing issues - VELMELIA-5801
            if (ixvaroDoc.ErrorMessage.Contains("[tiff]:"))
            {
                ixvaroDoc.TiffStatus = "E";
            }

            // TIFF fields are copied only when the TIFF file exists; otherwise they keep their
            // prior values, apart from the two flags set above.
            if (ixvaroExportDoc.TiffFile?.FileExists ?? false)
            {
                ixvaroDoc.ImageExt = ixvaroExportDoc.TiffFile.ImageExt;
                ixvaroDoc.HasPageLimit = ixvaroExportDoc.TiffFile.HasPageLimit;
                ixvaroDoc.HasAnnotations = ixvaroExportDoc.TiffFile.HasAnnotations;
                ixvaroDoc.HasRedaction = ixvaroExportDoc.TiffFile.HasRedaction;
                ixvaroDoc.TextPStatus = ixvaroExportDoc.TiffFile.TextPStatus;
                ixvaroDoc.PrintJobName = ixvaroExportDoc.TiffFile.PrintJobName;
                ixvaroDoc.TiffStatus = ixvaroExportDoc.TiffFile.TiffStatus;
            }

            // Populate custom and tag fields
            foreach (KeyValuePair<string, string> field in ixvaroExportDoc.ExtProps)
            {
                try
                {
                    // Each key must name an existing field; the first missing one is logged and
                    // rethrown, failing the whole create or update with the earlier fields already
                    // set in memory.
                    ixvaroDoc.Fields[field.Key].Value = field.Value;
                }
                catch (Exception)
                {
                    Log.Error($"Unable to find ExtProps field:  Key: {field.Key}, Value: {field.Value}");
                    throw;
                }
            }
            foreach (string tag in ixvaroExportDoc.Tags)
            {
                try
                {
                    // Tags are only ever set to true here; clearing happens in
                    // ResetExtendedProperties on the Update path.
                    ixvaroDoc.Fields[tag].Value = true;
                }
                catch (Exception)
                {
                    Log.Error($"Unable to find Tag field:  Tag: {tag}");
                    throw;
                }
            }
        }

        private void PopulateDupFields(IxvaroExportDocument ixvaroExportDoc, IxvaroDocument ixvaroDoc)
        {
            // This method runs both inside PopulateIxvaroFields and on the dup-only path, so it
            // touches only hash and dup fields and the parent dup family.
            ixvaroDoc.MD5Hash = ixvaroExportDoc.MD5Hash;
            ixvaroDoc.Sha1Hash = ixvaroExportDoc.Sha1Hash;
            ixvaroDoc._DupID = ixvaroExportDoc.DupId;
            ixvaroDoc.DupStatus = ixvaroExportDoc.DupStatus;
            ixvaroDoc._DupMethod = ixvaroExportDoc.DupMethod;
            ixvaroDoc.DupCustNames = ixvaroExportDoc.DupCustNames;
            ixvaroDoc.DupCustPaths = ixvaroExportDoc.DupCustPaths;
            ixvaroDoc.DupParentName = ixvaroExportDoc.DupParentName;
            ixvaroDoc.DupParentPath = ixvaroExportDoc.DupParentPath;

			// Refresh IxvaroParent links for top-level dups - VELMELIA-6624
			if (ixvaroExportDoc.IxvaroParentDupId > 0)
            {
				_ixvaroDocumentManagerIxvaroCase.UpdateIxvaroParentDupFamily(ixvaroExportDoc.IxvaroParentDupId);
			}
		}

        private void PopulateAttachmentFields(IxvaroExportDocument exportDoc, ConcreteIxvaroDocument ixvaroDoc)
        {
            // Attach is copied for every document, while the parent link below is made only for
            // attachments.
            ixvaroDoc.Attach = exportDoc.Attach;

            if (!exportDoc.IsAttachment)
            {
                return;
            }

            EnsureParentInfoIsCached(exportDoc.EdaId, exportDoc.EdaFamilyPid);       //Throws if parent doc not found.
            // EdaFamilyPid is the parent's EdaId, and the parent's case DocId is read back from
            // the cache entry just ensured.
            int parentDocId = _ixvaroDocInfoCache[exportDoc.EdaFamilyPid].DocId;

            _ixvaroDocumentManagerIxvaroCase.AttachDocument(parentDocId, ixvaroDoc.Id);
        }

        private void PopulateFilesAndFileInfo(IxvaroExportDocument exportDoc, ConcreteIxvaroDocument ixvaroDoc)
        {
            // The native file is moved first, and its result then feeds SourceApp, TiffStatus and
            // the native-present flag.
            _directFileManager.MoveNativeFile(exportDoc.NativeFile, ixvaroDoc);
            // The native file's own type is preferred; if there is no native or it has no type,
            // the record's FileType is used, and if both are null SourceApp is left unchanged.
            int? sourceAppFileType = exportDoc.NativeFile?.SourceAppFileType ?? ixvaroDoc.FileType;
            if (sourceAppFileType != null && _ixvaroDocumentManagerIxvaroCase.CanGetSourceApp())
            {
                ixvaroDoc.SourceApp = _ixvaroDocumentManagerIxvaroCase.GetSourceApp((int)sourceAppFileType);
            }
            bool nativeFileExists = exportDoc.NativeFile?.FileExists ?? false;
            // An existing status, such as "E" or the TIFF's own status set earlier, is kept; only
            // an empty status is filled, with "Y" when a native file exists and "N" without one.
            if (string.IsNullOrEmpty(ixvaroDoc.TiffStatus))
            {
                ixvaroDoc.TiffStatus = nativeFileExists ? "Y" : "N";
            }
            // Stored as 1 when the native file exists and 0 otherwise, through Convert.ToByte on
            // the bool.
            ixvaroDoc.Fields["_PS_NATIVEX"].Value = Convert.ToByte(nativeFileExists);

            _directFileManager.MoveTextFile(exportDoc.TextFile, ixvaroDoc);
            // The text status fields are read from the text file object after it has been moved.
            ixvaroDoc.OcrStatus = exportDoc.TextFile.OcrStatus;
            ixvaroDoc.Fields["TextXStatus"].Value = exportDoc.TextFile.TextXStatus;
            ixvaroDoc.Fields["_FTIndex"].Value = exportDoc.TextFile.FtIndex;
        }

        /// <summary>
        /// If native file has changed, this method will delete the old native and use the new one,
        /// AND clear all existing extended properties and tags.
        /// </summary>
        private void ResetFilesAndFields(IxvaroExportDocument ixvaroExportDocument, ConcreteIxvaroDocument concreteDocument)
        {
            // When the native file was replaced, the old pages are removed; PopulateDataAndFiles
            // later adds pages from the new TIFF, or none.
            if (_directFileManager.DeleteOutdatedNativeFile(ixvaroExportDocument, concreteDocument))
            {
                concreteDocument.Pages.DeletePages(concreteDocument.Id);
            }

            // This runs on every update, whether or not the native file changed.
            _ixvaroDocumentManagerIxvaroCase.ResetExtendedProperties(concreteDocument);
        }

        private void MoveTiffFile(IxvaroExportDocument exportDoc, ConcreteIxvaroDocument ixvaroDoc)
        {
            _directFileManager.MoveTiffFile(exportDoc.TiffFile, ixvaroDoc);
        }

        private void PopulateVolume(ConcreteIxvaroDocument ixvaroDoc)
        {
            string volumeRelativePath;
            // Example: an image directory "C:\Case\Images" and archive "C:\Case\Images\Vol001"
            // give ".\Vol001\"; an archive outside the image directory is passed as its full path,
            // with no backslash appended.
            string ixvaroImgDir = ixvaroDoc.Files.ImageDirectory.Path;
            string imgArchDir = ixvaroDoc.Files.ImageArchiveDirectory.Path;
            if (imgArchDir.StartsWith(ixvaroImgDir, StringComparison.Ordinal))
            {
                volumeRelativePath = "." + imgArchDir.Substring(ixvaroImgDir.Length) + @"\";
            }
            else
            {
                volumeRelativePath = imgArchDir;
            }
            ixvaroDoc.Volume = _ixvaroVolumeManager.GetIxvaroVolumeName(volumeRelativePath);
        }

        public void EnsureParentInfoIsCached(int edaId, int familyPid)
        {
            // The cache is checked first, so the case is queried at most once per parent and later
            // attachments of the same family reuse the entry.
            if (_ixvaroDocInfoCache.GetValueOrDefault(familyPid) == null)
            {
                // familyPid serves both as the EdaId lookup key in the case and as the cache key.
                ConcreteIxvaroDocument parentDoc = _ixvaroDocumentManagerIxvaroCase.GetDocumentByEdaId(familyPid);

                if (parentDoc == null)
                {
                    throw new PopulateIxvaroException($"Failed to get IXVARO parent document for Eda ID {edaId}, EdaFamilyPid {familyPid}");
                }

                // Cached under the parent's EdaId; edaId is used only in the error message.
                CacheDocInfo(parentDoc, parentDoc, familyPid);
            }
        }

        /// <summary>
        /// Internal _ONLY_ method to cache info post-record creation because many fields are computed and not known until inserted/updated.
        /// </summary>
        private IxvaroDocInfo CacheDocInfo(ConcreteIxvaroDocument concreteDocument, IxvaroDocument ixvaroDoc, int edaId)
        {
            // Built after insert or update, because the Id and other computed values only exist
            // then. The id always comes from concreteDocument, while the record path and folder
            // come from ixvaroDoc.
            var docInfo = new IxvaroDocInfo
            {
                DocId = concreteDocument.Id,
                RecordPath = ixvaroDoc.RecordPath,
                EdFolderPath = ixvaroDoc.EdFolder?.Name,
            };

            // Every cache write in this class goes through this Add, called from Create,
            // CreateErrorDoc, Update, ReExportDupData and EnsureParentInfoIsCached.
            _ixvaroDocInfoCache.Add(edaId, docInfo);
            return docInfo;
        }
    }
}
