/*
 * Reads the documents of an export in batches from the case database and fills each one's
 * load-file fields. These include lookup-based standard values, attachment data, optional
 * email-threading and near-duplicate values, tag columns, custom properties and a relative folder
 * path. InitializeReader, or InitializeReaderForFamilies, must run first to load the lookups and
 * the pending inventory ids; GetBatch then pages through those ids with DocumentsRead as the
 * cursor. The folder-path logic keeps two caches across calls, and one of them holds only the
 * current family's root, so its results depend on members of a family arriving one after another.
 * A failure while filling a document is rethrown in LoadFiles mode; otherwise it is logged and
 * attached to that document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dapper;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps.Meta;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.FileIdentification;
using IXVARO.SchemaManager;
using Microsoft.Data.SqlClient;

namespace IXVARO.Eda.Processes.Export
{
    public class ExportLoadFileDocumentReader : ExportSetReaderBase
    {
        /// <summary>
        /// Export location ids that limit which inventory ids count as pending.
        /// </summary>
        private IEnumerable<int> _locationIds;
        private string _clientName;
        /// <summary>
        /// Built once from the reader mode and the export's IncludeTextFiles setting, then run for
        /// every batch with the export_id and EdaIds parameters.
        /// </summary>
        private string _selectSql;
        /// <summary>
        /// Ordered ids still to read; GetBatch skips DocumentsRead of them, so the order must stay
        /// stable between calls.
        /// </summary>
        private IEnumerable<int> _pendingIds;

        /// <summary>
        /// Created only when the matching behavior flag is set; GetBatch uses these projects only
        /// under those same flags.
        /// </summary>
        private readonly IEmailThreadingProject _emailThreadingProject;
        private readonly INearDuplicateProject _ndProject;
        private readonly Models.ReviewProjects.IReviewManagementModel _reviewManagementModel;
        private readonly ExportSelectGenerator.ReaderModes _readerMode;

        /// <summary>
        /// Keyed by EdaId with one entry per document whose folder path was cached; it is never
        /// cleared, so it grows for the life of the reader.
        /// </summary>
        private IDictionary<int, IxvaroDocInfo> _ixvaroDocInfoCache;
        /// <summary>
        /// Keyed by FamilyPid and holding at most one entry, the current family root, because
        /// CacheDocInfo clears it whenever a new family starts.
        /// </summary>
        private IDictionary<int, IxvaroDocInfo> _ixvaroPathInfoCache;
        public int Total { get; private set; }
        /// <summary>
        /// Counts ids fetched, not documents filled successfully, because it advances before the
        /// query runs.
        /// </summary>
        public int DocumentsRead { get; private set; }

        public ExportLoadFileDocumentReader(IEdaCase edaCase, IXVARO.EdaData.Exports.Export export, IEnumerable<int> locationIds, ExportSelectGenerator.ReaderModes readerMode) : 
            base(edaCase, export)
        {
            _locationIds = locationIds;
            _readerMode = readerMode;
            _selectSql = ExportSelectGenerator.GenerateSelect(readerMode, export.GetExportConfig().IncludeTextFiles);
            _reviewManagementModel = edaCase.ReviewManagementModel;

            // Must run before the flag checks below, which read EnabledBehaviors.
            SetEnabledBehaviors();

            if (EnabledBehaviors.HasFlag(ExportBehaviors.EmailThreadingFields))
            {
                _emailThreadingProject = EmailThreadingProjectFactory.Create(edaCase);
            }

            if (EnabledBehaviors.HasFlag(ExportBehaviors.NearDupeFields))
            {
                _ndProject = NearDuplicateProjectFactory.Create(edaCase);
            }
                        
            _ixvaroDocInfoCache = new SortedList<int, IxvaroDocInfo>();
            _ixvaroPathInfoCache = new SortedList<int, IxvaroDocInfo>();
        }

        /// <summary>
        /// Runs once: later calls return at once because IsInitialized is already set. With
        /// loadFileProcessing false, no pending ids are loaded, so InitializeReaderForFamilies must
        /// supply them before GetBatch.
        /// </summary>
        public void InitializeReader(bool includeExportedDocs = true, bool loadFileProcessing = true, bool loadTagLookupOnly = false)
        {
            if (IsInitialized)
                return;

            var sw = Stopwatch.StartNew();

            // Lookup tables
            InitializeLookups(loadTagLookupOnly);

            if (loadFileProcessing)
            {
                // Get document inventory ids to read and export
                _pendingIds = GetPendingIds(includeExportedDocs);
                Total = _pendingIds.Count();
            }

            // Get client name for case
            _clientName = GetClientName();
            IsInitialized = true;

            InitializationTime = sw.Elapsed;
        }

        /// <summary>
        /// Replaces the pending ids with those of the given families and rewinds the cursor to 0,
        /// so the next GetBatch starts at the first family id. It neither loads lookups nor checks
        /// IsInitialized.
        /// </summary>
        public List<int> InitializeReaderForFamilies(List<int> familyPids, bool includeExportedDocs = true)
        {
            _pendingIds = GetPendingIdsForFamily(familyPids,includeExportedDocs);
            Total = _pendingIds.Count();
            DocumentsRead = 0;

            return _pendingIds.ToList();
        }

        public IEnumerable<ExportLoadFileDocument> GetBatch()
        {
            // With BatchSize 500 and DocumentsRead 1000, this takes ids at positions 1000 to 1499;
            // an empty result means every pending id has been read.
            var idBatch = _pendingIds.Skip(DocumentsRead).Take(this.BatchSize).ToArray();

            if (idBatch.Length == 0)
                return new ExportLoadFileDocument[] { };

            var sw = Stopwatch.StartNew();

            // The cursor moves before the query, so ids whose query fails even after retries are
            // not fetched again.
            DocumentsRead += idBatch.Length;

            // Get documents
            var values = new DynamicParameters();
            values.AddDynamicParams(new { export_id = Export.ID, EdaIds = idBatch });

            // Each retry attempt opens its own connection, and the buffered query turns the rows
            // into a list before that connection is disposed.
            var docs = Retryable.Execute(() =>
            {
                using (var conn = GetConnection())
                {
                    return conn.Query<ExportLoadFileDocument>(_selectSql, values, null, true, CommandTimeout).ToList();
                }
            }, RetryEvaluator, WaitTimeProvider, DefaultRetryLog);

            // Get email threading, near dupe fields (if needed)
            Dictionary<int, EdaThreadItem> emailThreadings = null;
            // Thread and near-duplicate data are fetched once for the whole batch rather than once
            // per document.
            if(EnabledBehaviors.HasFlag(ExportBehaviors.EmailThreadingFields))
            {
                emailThreadings = GetEmailThreadingLookup(docs);
            }
            Dictionary<int, NearDupeGroupItem> ndGroups = null;
            if (EnabledBehaviors.HasFlag(ExportBehaviors.NearDupeFields))
            {
                ndGroups = GetNearDupeLookup(Export.ID, docs);
            }

            bool setDocTags = EnabledBehaviors.HasFlag(ExportBehaviors.TagFields);
            bool setDocTagsList = EnabledBehaviors.HasFlag(ExportBehaviors.TagListField);

            // Set fields
            foreach (var doc in docs)
            {
                try
                {
                    // Standard fields
                    SetStandardFields(doc);

                    // Email threading fields
                    if (EnabledBehaviors.HasFlag(ExportBehaviors.EmailThreadingFields))
                    {
                        // Documents missing from the lookup get null, and the setter then leaves
                        // their fields at default values.
                        SetEmailThreadingFields(doc, emailThreadings.GetValueOrDefault(doc.EdaId, null));
                    }

                    if (EnabledBehaviors.HasFlag(ExportBehaviors.NearDupeFields))
                    {
                        SetNearDupeFields(doc, ndGroups.GetValueOrDefault(doc.EdaId, null));
                    }

                    // Tags
                    if (setDocTagsList || setDocTags)
                    {
                        var tagLocations = DocTagLookup[doc.EdaId];

                        if (setDocTagsList)
                        {
                            // Tag keys without a name are dropped: keys [3, 7] with only 3 named
                            // "Hot" give "Hot".
                            doc.Tags = string.Join(";", tagLocations.Select(t => TagNameLookup.GetValueOrDefault(t, null)).Where(t => t != null));
                        }

                        if (setDocTags)
                        {
                            foreach (var tag in TagNameLookup)
                            {
                                // Adds one column for every known tag, holding how often its key
                                // appears in the document's tag list: keys [3, 3] give 2 for tag 3
                                // and 0 for all others.
                                doc.TagFields.Add(tag.Value, tagLocations.Count(x => x == tag.Key));
                            }
                        }
                    }


                    // Misc fields
                    doc.HasText = doc.TextFileExists;

                    // CustomProps
                    PopulateCustomProps(doc);

                    // EDpath
                    if (EnabledBehaviors.HasFlag(ExportBehaviors.EdFolderPathField))
                    {
                        // Needs MailStoreFilename, MailStoreCat, Source and ContainerPath, which
                        // SetStandardFields has set earlier in this loop.
                        PopulateEDLoaderFolderPath(doc);
                    }
                }
                catch (Exception ex)
                {
                    // If the export mode is LoadFiles, there is no reason to populate the fields and
                    // set the error message to the CSV/DAT file since it's not going to be exported.
                    if (_readerMode == ExportSelectGenerator.ReaderModes.LoadFiles)
                    {
                        throw;
                    }

                    // In the other modes the document stays in the batch: fields after the failing
                    // step stay unset, and the message goes before any earlier ErrorMessage.
                    string msg = $"Error while reading and setting document fields for \"{doc.FileName}\", EdaId {doc.EdaId}. Reason: {ex.Message}";
                    EdaCase.ExportModel.LogExportError(Export.ID, doc.EdaId, ExportErrorCategory.SystemError, msg, ex.ToString(), "");
                    Log.Error($"{ExportErrorCategory.SystemError.GetDescription()}. inventoryId: {doc.EdaId}. {msg}.{Environment.NewLine}{ex}{Environment.NewLine}");
                    doc.ErrorMessage = string.IsNullOrWhiteSpace(doc.ErrorMessage) ? msg : $"{msg}{Environment.NewLine}{doc.ErrorMessage}";
                }
            }

            // Covers both the query and the field filling for this batch.
            TotalFetchTime += sw.Elapsed;

            return docs;
        }

        /// <summary>
        /// Set export fields that don't need to be populated by query
        /// </summary>
        /// <param name="doc"></param>
        private new void SetStandardFields(ExportLoadFileDocument doc)
        {
            base.SetStandardFields(doc);

            var sourceInfo = SourceInfoLookup.GetValueOrDefault(doc.SourceId, null);
            doc.Source = sourceInfo.SourceName ?? string.Empty;
            doc.SourcePath = sourceInfo.SourcePath ?? string.Empty;
            doc.Custodian = CustodianLookup.GetValueOrDefault(doc.CustodianId, null) ?? "";
            doc.Session = sourceInfo.ImportSessionName ?? "";
            // SessionId is 0 while the case is still being processed; otherwise it is the source's
            // import session id.
            doc.SessionId = EdaCase.Properties.IsEdaProcessing ? 0 : sourceInfo.ImportSessionId;
            doc.Case = EdaCase.Properties.Name;
            doc.Client = _clientName;
            doc.ContainerPath = InventoryItemExtensions.ContainerPathFromCompositeName(doc.CompositeName);

            // Mail-store name and category are set only when MailStoreId is positive; otherwise
            // they keep their queried values.
            if (doc.MailStoreId > 0)
            {
                var msInfo = MailStoreInfoLookup.GetValueOrDefault(doc.MailStoreId, null);
                doc.MailStoreFilename = msInfo.Filename;
                doc.MailStoreCat = msInfo.Category;
            }

            // AttachData
            var attachRec = AttachRecord.ParseAttachData(doc.AttachData);
            doc.Attach = attachRec.AttachNames;
            doc.AttachList = attachRec.AttachNumbers;
            doc.AttachParent = attachRec.AttachParent;
            doc.AttachRange = attachRec.AttachRange;
        }

        /// <summary>
        /// A null item leaves every ET_ field at its default. Ids are zero-padded to eight digits,
        /// so 42 becomes "00000042", and a missing message or parent id becomes "".
        /// </summary>
        private static void SetEmailThreadingFields(ExportLoadFileDocument doc, EdaThreadItem threadItem)
        {
            if (threadItem == null)
                return;

            // A document is inclusive when it is an inclusive attachment or an inclusive message.
            doc.ET_Inclusive = threadItem.IsInclusiveAttach || threadItem.IsInclusiveMessage;
            doc.ET_InclusiveReason = threadItem.InclusiveReason;
            doc.ET_IsMessage = threadItem.IsEmail;
            doc.ET_MessageId = threadItem.MessageId.HasValue ? $"{threadItem.MessageId:D8}" : "";
            doc.ET_ParentId = threadItem.ParentId.HasValue ? $"{threadItem.ParentId:D8}" : "";
            doc.ET_ThreadId = $"{threadItem.ThreadId:D8}";
            doc.ET_ThreadIndex = threadItem.ThreadIndex;
            doc.ET_ThreadSize = threadItem.ThreadSize;
            doc.ET_ThreadSort = threadItem.ThreadSort;
            doc.ET_Indent = threadItem.Level;
        }

        private static void SetNearDupeFields(ExportLoadFileDocument doc, NearDupeGroupItem ndItem)
        {
            if (ndItem == null)
                return;

            doc.ND_Master = ndItem.Master;
            doc.ND_IsMaster = ndItem.IsMaster;
            doc.ND_Score = ndItem.Similarity;
        }

        private Dictionary<int, EdaThreadItem> GetEmailThreadingLookup(IEnumerable<ExportLoadFileDocument> docs)
        {
            var docIds = docs.Select(d => d.EdaId).ToList();
            var emailThreadItems = _emailThreadingProject.GetThreadInformation(docIds);
            // ToDictionary throws if the project returns two items with the same InventoryId.
            return emailThreadItems.ToDictionary(x => x.InventoryId);
        }

        /// <summary>
        /// The export id is passed through, so group assignments come from that export's context;
        /// duplicate InventoryIds make ToDictionary throw.
        /// </summary>
        private Dictionary<int, NearDupeGroupItem> GetNearDupeLookup(int exportId, IList<ExportLoadFileDocument> docs)
        {
            var docIds = docs.Select(d => d.EdaId).ToList();
            var emailThreadItems = _ndProject.GetGroupAssignments(exportId, docIds);
            return emailThreadItems.ToDictionary(x => x.InventoryId);
        }

        private IEnumerable<int> GetPendingIdsForFamily(List<int> familyPids, bool includeExportedDocs)
        {
            IEnumerable<int> idList = EdaCase.ExportItemsModel.GetInventoryIdsForExportLocationsForFamily(Export.ID, _locationIds, familyPids,includeExportedDocs);
            return idList;
        }
        /// <summary>
        /// get ids of documents that must still be exported
        /// </summary>
        /// <param name="includeExportedDocs"></param>
        /// <returns></returns>
        private IEnumerable<int> GetPendingIds(bool includeExportedDocs)
        {
            IEnumerable<int> idList = EdaCase.ExportItemsModel.GetInventoryIdsForExportLocations(Export.ID, _locationIds, includeExportedDocs);
            return idList;
        }

        private string GetClientName()
        {
            return EdaCase.EdaEnvironment.CaseListings.GetClientName(EdaCase.Properties.Uuid);
        }

        /// <summary>
        /// Opens one connection and runs one query per document, replacing CustomProps with the
        /// rows returned.
        /// </summary>
        private void PopulateCustomProps(ExportLoadFileDocument doc)
        {
            // Using basic connection to prevent transaction lock escalation
            using (var conn = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
            {
                var values = new DynamicParameters();
                values.AddDynamicParams(new { Eda_Id = doc.EdaId });
                conn.Open();
                doc.CustomProps = conn.Query<CustomProp>(ExportSelectGenerator.GenerateCustomPropsSelect(),
                    values, null, true, CommandTimeout).ToList();
            }
        }

        /// <summary>
        /// populates the EDLoaderFolderPath which is the relative path to where the document is located (excluding filename) 
        /// </summary>
        /// <param name="doc"></param>        
        private void PopulateEDLoaderFolderPath(ExportLoadFileDocument doc)
        {
            string folderPath = string.Empty;
            IxvaroDocInfo ixvaroDoc = null;

            try
            {

                string originalRelativePath = GetRelativePathFromFolder(doc);

                if (FileCategoryExtensions.IsMailStore(doc.MailStoreCat))
                {
                    // With CompositeName "C:\x\box.pst?Inbox?Sub" and MailStoreFilename "box.pst",
                    // the text after "box.pst?" is "Inbox?Sub", so the path becomes
                    // "box.pst\Inbox?Sub" before shortening.
                    int sourceIndex = doc.CompositeName.LastIndexOf(doc.MailStoreFilename + "?");
                    folderPath = doc.CompositeName.Substring(sourceIndex + doc.MailStoreFilename.Length + 1);
                    folderPath = $"{doc.MailStoreFilename}\\{folderPath}";

                    if (FileCategoryExtensions.IsNotesStore(doc.MailStoreCat))
                    {
                        folderPath = folderPath.Replace("($", "(");
                    }
                    // Paths longer than 450 characters are shortened, with "(..)" marking the
                    // removed part.
                    folderPath =
                        folderPath.ToShortenedFilePath(
                            includeRoot: true,
                            isNetworkRelative: false,
                            standardizeCase: true,
                            elipsis: "(..)", windowsPathLength: 450);
                }
                else if (doc.Level != 0)
                {
                    //only applies to email attachments and loose documents
                    if (!doc.IsEmail || !FileCategoryExtensions.IsMimeMailStore(doc.MailStoreCat))
                    {
                        if (!doc.IsCommunication)
                        {
                            //new document (first iteration)
                            if (_ixvaroDocInfoCache.Count > 0 && !_ixvaroDocInfoCache.ContainsKey(doc.Pid))
                            {
                                if (_ixvaroPathInfoCache.ContainsKey(doc.FamilyPid))
                                {

                                    ixvaroDoc = _ixvaroPathInfoCache[doc.FamilyPid];
                                    folderPath = ixvaroDoc.EdFolderPath;
                                    ixvaroDoc.FileInChain = true;
                                }
                                else
                                {
                                    folderPath = RetrieveArchivePath(doc).ToShortenedFilePath(
                                        includeRoot: true,
                                        isNetworkRelative: false,
                                        standardizeCase: true,
                                        elipsis: "(..)", windowsPathLength: 450);
                                }


                            }
                            //attachment (should exist)
                            else if (_ixvaroPathInfoCache.ContainsKey(doc.FamilyPid))
                            {
                                ixvaroDoc = _ixvaroPathInfoCache[doc.FamilyPid];

                                if (ixvaroDoc.FileInChain)
                                {
                                    folderPath = ixvaroDoc.EdFolderPath;



                                }
                                else
                                {
                                    folderPath = RetrieveArchivePath(doc).ToShortenedFilePath(
                                    includeRoot: true,
                                    isNetworkRelative: false,
                                    standardizeCase: true,
                                    elipsis: "(..)",
                                    windowsPathLength:450);

                                }
                            }
                            else //new attachment
                            {
                                folderPath = RetrieveArchivePath(doc).ToShortenedFilePath(
                                    includeRoot: true,
                                    isNetworkRelative: false,
                                    standardizeCase: true,
                                    elipsis: "(..)",
                                    windowsPathLength: 450);
                            }
                        }
                    }
                }

                /* add folderPathToArchive with Relative Path*/
                folderPath = Path.Combine(originalRelativePath, folderPath);
                // Removes every occurrence of the document's Directory text, not only a leading
                // one.
                folderPath = folderPath.Replace(doc.Directory, "");
                // For attachments of the cached family, the root's record-path parts and the
                // document's own name are removed so that only the folder part is left.
                if (doc.IsAttachment || doc.IsEmailAttachment)
                {
                    if (_ixvaroPathInfoCache.ContainsKey(doc.FamilyPid))
                    {

                        folderPath = GetCorrectedPath(folderPath, doc.FamilyPid);
                        //clean up folder path
                        folderPath = CleanUpFileNameFromFolderPath(folderPath, doc);
                    }
                }
                // Prefixes the source name when the first path segment is not exactly that name;
                // an empty path always gets the prefix.
                if (!FolderStartsWithSourceName(folderPath, doc.Source.ToSafeWindowsFileName(" ")))
                {
                    folderPath = doc.Source.GetFileNameSafe() + "\\" + folderPath;
                }


                if (!folderPath.EndsWith("\\"))
                    folderPath = folderPath.AddBackslash();



                /* add to _ixvaroPathInfoCache */
                CacheDocInfo(doc, folderPath);

                /* Populate FolderPathToArchive Parameter */
                doc.EdFolderPath = folderPath;
            }
            catch (Exception e)
            {
                Log.Error($"Error occurred while setting EdFolderPath. inventoryId: {doc.EdaId}.{Environment.NewLine}{e.ToLogMessage()}{Environment.NewLine}");
            } 
        }

        /// <summary>
        /// Every occurrence of the sanitized directory and file name of FileName is removed from
        /// the path, not only at the end. ContainerPath is removed only when FileName contains it,
        /// and then one trailing "\" and then one trailing "?" are cut off. On an exception, the
        /// partly cleaned path is returned.
        /// </summary>
        private string CleanUpFileNameFromFolderPath(string folderName, ExportLoadFileDocument doc)
        {
            var result = string.Empty;
            try
            {
                result = folderName;
                string dirName = System.IO.Path.GetDirectoryName(doc.FileName.ToSafeWindowsFileName("_"));
                string fileName = System.IO.Path.GetFileName(doc.FileName.ToSafeWindowsFileName("_"));
                if (!string.IsNullOrEmpty(dirName))
                {
                    result = result.Replace(dirName, "");
                }
                if (!string.IsNullOrEmpty(fileName))
                {
                    result = result.Replace(fileName, "");
                }
                if (!string.IsNullOrEmpty(doc.ContainerPath))
                {
                        if (doc.FileName.Contains(doc.ContainerPath))
                    {
                        result = result.Replace(doc.ContainerPath, "");
                        if (result.EndsWith(@"\"))
                            result = result.Substring(0, result.Length - 1);
                        if (result.EndsWith(@"?"))
                            result = result.Substring(0, result.Length - 1);
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error($"CleanUpFileNameFromFolderPath(). inventoryId: {doc.EdaId}.{Environment.NewLine}{e.ToLogMessage()}{Environment.NewLine}");
            }
            return result;
        }

        /// <summary>
        /// Compares only the first backslash-separated segment, with exact case-sensitive equality:
        /// "Src\a\" matches "Src", "src\a\" does not.
        /// </summary>
        private bool FolderStartsWithSourceName(string folderName, string sourceName)
        {
            if (folderName.Length > 0)
            {
                var splitArray = folderName.Split('\\');
                if(splitArray[0] == sourceName)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Strips the family root's record-path parts, last added first. RecordPath "a.zip~b.txt~"
        /// gives ["b.txt", "a.zip"], and each part is removed with "?\", then "\", then bare.
        /// "Src\a.zip?\docs\" becomes "Src\docs\". The input is returned unchanged if the family is
        /// not cached.
        /// </summary>
        private string GetCorrectedPath(string orginalFolder, int familyPid)
        {
            var originalFolder = orginalFolder;

            string correctedPath = originalFolder;


            if (_ixvaroPathInfoCache.ContainsKey(familyPid))
            {
                foreach (var namePart in _ixvaroPathInfoCache[familyPid].RecordPath.Split('~')
                    .AsEnumerable().Reverse().Where(s => s.Length>0).ToArray())
                {
                    if (namePart.Length > 0)
                    {


                        correctedPath = correctedPath.Replace(namePart + "?" + @"\", "");
                        correctedPath = correctedPath.Replace(namePart + @"\", "");
                        correctedPath = correctedPath.Replace(namePart, "");
                        originalFolder = correctedPath;
                    }
                }

            }
            return originalFolder;
        }

        /// <summary>
        /// Add throws if this EdaId is already cached, for example when the same ids are read again
        /// after InitializeReaderForFamilies; the caller catches and logs the exception.
        /// </summary>
        private void CacheDocInfo(ExportLoadFileDocument ixvaroDoc, string edFolderPath)
        {
            IxvaroDocInfo docInfo = new IxvaroDocInfo()
            {
                DocId = ixvaroDoc.Pid,
                RecordPath = ixvaroDoc.FullPath.Replace(ixvaroDoc.Directory + @"\", ""),
                EdFolderPath = edFolderPath
            };

            _ixvaroDocInfoCache.Add(ixvaroDoc.EdaId, docInfo);

            IxvaroDocInfo rootDoc = null;

            if (_ixvaroPathInfoCache.ContainsKey(ixvaroDoc.FamilyPid))
            {
                rootDoc = _ixvaroPathInfoCache[ixvaroDoc.FamilyPid];

                // Same family: the name is added to the chain, so "a.zip~" becomes "a.zip~b.txt~".
                // The root keeps the folder path of the first member.
                rootDoc.RecordPath = rootDoc.RecordPath + ixvaroDoc.FileName + "~";

            }
            else
            {
                // A new family drops the previous root, so only one family is tracked at a time.
                _ixvaroPathInfoCache?.Clear();

                rootDoc = new IxvaroDocInfo();
                rootDoc.DocId = ixvaroDoc.FamilyPid;
                // RecordPath is still null here; concatenating null with a string yields just the
                // string, so this gives "name~".
                rootDoc.RecordPath = rootDoc.RecordPath + ixvaroDoc.FileName + "~";
                rootDoc.EdFolderPath = edFolderPath;
                _ixvaroPathInfoCache.Add(ixvaroDoc.FamilyPid, rootDoc);
            }
        }

        /// <summary>
        /// Turns composite separators into folders: "x.zip?dir?f.txt" becomes "x.zip\dir\f.txt".
        /// </summary>
        private string RetrieveArchivePath(ExportLoadFileDocument ixvaroDoc)
        {
            return ixvaroDoc.CompositeName.Replace("?", @"\");
        }

        /// <summary>
        /// Returns the Directory text after the first occurrence of the source name, without one
        /// leading backslash. Directory "D:\data\Src\sub" with Source "Src" splits into
        /// ["D:\data\", "\sub"] and gives "sub". The result is "" when the name is absent and null
        /// for a null document.
        /// </summary>
        private string GetRelativePathFromFolder(ExportLoadFileDocument ixvaroDoc)
        {
            string relativePath = string.Empty;

            if (ixvaroDoc == null)
            {
                return null;
            }

            if (ixvaroDoc.Directory.Contains(ixvaroDoc.Source))
            {
                string[] removeSourceFolders = ixvaroDoc.Directory.Split(new string[] { ixvaroDoc.Source }, StringSplitOptions.None);

                if (removeSourceFolders.Length > 0)
                {
                    relativePath = removeSourceFolders[1].StartsWith(@"\") ? removeSourceFolders[1].Substring(1) : removeSourceFolders[1];
                }

            }

            return relativePath;
        }
    }
}
