/*
 * Builds the list of items for one export and stores them as pending export item rows, then queues
 * the follow-up jobs for that export. GenerateExportSet drives every stage in a fixed order: mark
 * the export in progress, prepare the case, collect candidate ids for the export scope, drop ids
 * already exported, resolve candidates through five resolvers, remove privilege-excluded families,
 * expand email threads, load sorted exportables, and write them in batches. The per-run fields
 * (_exportStarted, _emailThreadingMode, _progressMsg) are set by GenerateExportSet and read by the
 * private helpers, so those helpers rely on being called from it. Cancellation is checked between
 * stages and after each written batch. Any exception marks the export failed and is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Tagging;
using IXVARO.FileIdentification;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Eda.Analytics;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Bound to one case and one export at construction; GenerateExportSet is the only public entry
    /// point and fills the per-run fields its helpers read.
    /// </summary>
    public class ExportSetGenerator
    {
        #region Fields

        /// <summary>
        /// Number of export item rows buffered in WriteExportables before they are committed,
        /// progress is reported and cancellation is checked.
        /// </summary>
        private const int CommitBatchSize = 1000;

        private const int FetchBatchSize = 1000;

        /// <summary>
        /// Set when generation starts; CheckForCancel and the final log line subtract it from
        /// DateTime.Now to report elapsed time.
        /// </summary>
        private DateTime _exportStarted = DateTime.MinValue;

        private readonly IEdaCase EdaCase;

        /// <summary>
        /// Taken from the case once, in the constructor; used for the state, detail, config and
        /// failure updates of the export.
        /// </summary>
        private readonly IExportModel ExportsModel;
        /// <summary>
        /// Local cancel request; the Cancelled property combines it with the export's own flag.
        /// </summary>
        private bool _cancelled = false;

        /// <summary>
        /// Chosen once near the start of GenerateExportSet by GetEmailThreadingMode and read again
        /// when candidates are expanded.
        /// </summary>
        private EmailThreadingModes _emailThreadingMode;
        /// <summary>
        /// Progress text chosen after sorting; WriteExportables passes it to UpdateDetail for every
        /// committed batch.
        /// </summary>
        private string _progressMsg;

        #endregion

        /// <summary>
        /// Export may be null here; GenerateExportSet checks for that before doing any work.
        /// </summary>
        public ExportSetGenerator(IEdaCase edaCase, IXVARO.EdaData.Exports.Export export)
        {
            EdaCase = edaCase;
            ExportsModel = EdaCase.ExportModel;
            Export = export;
        }

        #region Properties

        /// <summary>
        /// Reads true when either this generator or the export itself was cancelled; the setter
        /// changes only the local flag, so setting false cannot undo a cancel recorded on the
        /// export.
        /// </summary>
        public bool Cancelled
        {
            get => _cancelled || Export.Cancelled;
            set => _cancelled = value;
        }

        public IXVARO.EdaData.Exports.Export Export { get; }

        /// <summary>
        /// Read from the case on every access rather than cached.
        /// </summary>
        private IEdaTaggingModel TaggingModel => EdaCase.TaggingModel;

        #endregion

        #region Methods - Public

        /// <summary>
        /// procSessId is passed to QueueForExport and to every job added, tying the queued work to
        /// the calling processing session. A cancel check returns without raising, leaving the
        /// export state as the earlier stages set it.
        /// </summary>
        public void GenerateExportSet(int procSessId)
        {
            try
            {
                // The guard throws before any state or detail update, so nothing is written for an
                // export that was never set.
                if (Export == null)
                {
                    throw new NullReferenceException("No parent export has been set for the export set generation.");
                }

                // Totals are zero during setup stages; real counts are reported only while
                // WriteExportables commits batches.
                UpdateDetail(Export.ID, ExportOperations.Generate, 0, 0, "Preparing case for export");

                // Must run before the log lines below, which report the mode, and before thread
                // expansion reads it.
                _emailThreadingMode = GetEmailThreadingMode();
                _exportStarted = DateTime.Now;

                // Marked InProgress before case preparation, so a failure later is recorded
                // against a running export.
                ExportsModel.UpdateState(Export.ID, ExportState.InProgress);

                ExportConfig exportConfig = Export.GetExportConfig();

                Log.Info("Beginning export set generation");
                Log.Info($"Selected Export: {Export.Name} (Id: {Export.ID.ToString()})");
                Log.Info($"Export mode: {exportConfig.ExportScope.ToString()}");
                Log.Info($"Email threading mode : {_emailThreadingMode.ToString()}");
                Log.Info($"Include attached items : {exportConfig.IncludeAttachments.ToString()}");
                Log.Info($"Batch size : {CommitBatchSize.ToString()}");

                // Privilege and Folder exports skip numbering setup, matching WriteExportables,
                // which assigns no export numbers for those two types.
                if (Export.Type != ExportType.Privilege && Export.Type != ExportType.Folder)
                {
                    ConfigureNumbering();
                    Log.Info(
                        $"Numbering: Seed={exportConfig.NumberingSeed}, AlphaNumeric={exportConfig.AlphaNumericNumbering.ToString()}, Attachments={exportConfig.NumberAttachments.ToString()}");
                }

                Stopwatch sw = Stopwatch.StartNew();
                HashSet<int> candidateIds = null;
                HashSet<int> previouslyExportedIds = null;
                HashSet<int> excludedIds = null;
                List<int> resolvedIds = null;
                // Shared between GetSortedExportables and WriteExportables: it is handed to
                // GetExportables first and then read and updated while numbers are assigned per
                // family.
                Dictionary<int, FamilyExportNumber> familyExportNumbers = new Dictionary<int, FamilyExportNumber>();

                if (CheckForCancel())
                {
                    return;
                }

                sw.Restart();
                // Tag burning happens before the candidate lookups below, which read tagged item
                // ids.
                PrepareCaseForExport();
                Log.Info($"Case preparation took: {sw.Elapsed.ToString()}");

                if (CheckForCancel())
                {
                    return;
                }

                UpdateDetail(Export.ID, ExportOperations.Generate, 0, 0, "Retrieving candidate ids");

                sw.Restart();
                // Copied into a HashSet so duplicate ids collapse and the set operations below
                // work on unique values.
                candidateIds = new HashSet<int>(GetCandidateIds());
                Log.Info($"Retrieval of export candidates ({candidateIds.Count.ToString("N0")}) took: {sw.Elapsed.ToString()}");

                // Excluded ids apply only to Privilege scope; other scopes get an empty set so the
                // later Except and Any calls need no null checks.
                if (exportConfig.ExportScope == ExportScopes.Privilege)
                {
                    sw.Restart();
                    excludedIds = new HashSet<int>(GetExcludedIds());
                    Log.Info($"Retrieval of excluded ids ({excludedIds.Count.ToString("N0")}) took: {sw.Elapsed.ToString()}");
                }
                else
                {
                    excludedIds = new HashSet<int>();
                }

                if (CheckForCancel())
                {
                    return;
                }

                // When no candidates exist, resolution and writing are skipped entirely and the
                // run goes straight to updating the last-export time and queuing.
                if (candidateIds != null && candidateIds.Any())
                {
                    sw.Restart();
                    // Ids this export already holds are removed so a rerun adds only new items;
                    // e.g. candidates {1,2,3} with {2} already exported leave {1,3}. The full
                    // previously-exported set is still passed on so archive resolution can see
                    // families that are already in the export.
                    previouslyExportedIds = new HashSet<int>(EdaCase.ExportItemsModel.GetExportedInventoryIds(Export.ID, true));
                    candidateIds = new HashSet<int>(candidateIds.Except(previouslyExportedIds));
                    Log.Info($"Removal of previously exported items took: {sw.Elapsed.ToString()}");

                    if (CheckForCancel())
                    {
                        return;
                    }

                    sw.Restart();
                    // Resolution maps candidates to the ids that are actually exported, which for
                    // several resolvers are family parent ids rather than the candidates
                    // themselves.
                    resolvedIds = ResolveCandidateIds(candidateIds, excludedIds, previouslyExportedIds);
                    Log.Info(
                        $"{candidateIds.Count.ToString("N0")} Export candidates resolved to {resolvedIds.Count.ToString("N0")} exportables taking: {sw.Elapsed.ToString()}");

                    // Excluded ids are family parent ids, so they are removed after resolution,
                    // once candidates have been mapped to family parents; e.g. resolved {40,50}
                    // with excluded {50} leave {40}.
                    if (exportConfig.ExportScope == ExportScopes.Privilege)
                    {
                        sw.Restart();
                        resolvedIds = resolvedIds.Except(excludedIds).ToList();

                        Log.Info($"Retrieval, resolution and removal of ({excludedIds.Count.ToString("N0")}) excluded candidate ids took: {sw.Elapsed.ToString()}");
                    }

                    if (CheckForCancel())
                    {
                        return;
                    }

                    // Computed once and used for thread expansion, for duplicate tracking while
                    // writing, and for the duplicate reset.
                    bool isExcludeDuplicates = IsExcludeDuplicates();

                    if (_emailThreadingMode != EmailThreadingModes.None)
                    {
                        sw.Restart();

                        if (_emailThreadingMode == EmailThreadingModes.Advanced)
                        {
                            // Advanced uses the case's threading data; ConversationId is the
                            // fallback GetEmailThreadingMode picks when case threading is turned
                            // off.
                            resolvedIds = new List<int>(ExpandEmailThreadIds(resolvedIds, isExcludeDuplicates));
                        }
                        else if (_emailThreadingMode == EmailThreadingModes.ConversationId)
                        {
                            resolvedIds = new List<int>(ExpandEmailThreadIdsOnConversationId(resolvedIds, isExcludeDuplicates));
                        }

                        //Remove the included emails that are actually excluded.
                        if (excludedIds.Any())
                        {
                            // Thread expansion can bring back members of excluded families, so the
                            // exclusion is applied a second time here.
                            resolvedIds = new List<int>(resolvedIds.Except(excludedIds));
                        }

                        Log.Info($"Email thread expansion took: {sw.Elapsed.ToString()}");
                    }

                    if (CheckForCancel())
                    {
                        return;
                    }

                    List<Exportable> exportables = null;
                    sw.Restart();
                    //I factored this into its own method mostly for stress/performance testing - but this also makes things a tad more readable
                    exportables = GetSortedExportables(resolvedIds, exportConfig.ExportSetOrderBys, exportConfig.EmailSortOrder, familyExportNumbers);
                    Log.Info($"GetSortedExportables ran in {sw.Elapsed.ToString()}");

                    // The step prefix is dropped for Privilege exports, which finish at the end of
                    // this method without queuing later steps.
                    _progressMsg = Export.Type == ExportType.Privilege
                        ? Models.ExportOperations.Generate.GetDescription().Replace("Step 1 of 3: ", string.Empty)
                        : Models.ExportOperations.Generate.GetDescription();

                    UpdateDetail(Export.ID, ExportOperations.Generate, 0, 0, _progressMsg);

                    if (CheckForCancel())
                    {
                        return;
                    }

                    // Starts with the duplicate hashes already recorded for this export;
                    // WriteExportables adds to it and ResetExportDuplicates consumes it.
                    HashSet<string> dupHashes = new HashSet<string>(EdaCase.ExportItemsModel.GetExportedDupHashes(Export.ID));

                    WriteExportables(exportables, dupHashes, isExcludeDuplicates, familyExportNumbers);

                    // Runs only after all rows are written, so it sees the hashes gathered from
                    // every batch.
                    ResetExportDuplicates(dupHashes, isExcludeDuplicates);
                }

                if (CheckForCancel())
                {
                    return;
                }

                // Stored in UTC; _exportStarted uses local time and serves only for elapsed-time
                // logging.
                ExportsModel.UpdateLastExport(Export, DateTime.UtcNow);

                // Privilege exports are complete once their rows are written; nothing is queued
                // and no jobs are added.
                if (Export.Type == ExportType.Privilege)
                {
                    ExportsModel.UpdateState(Export.ID, ExportState.Complete);
                    return;
                }

                int queuedItemCount = 0;

                Log.Info("Queuing items for export");
                // Returns how many items were queued; that count decides whether any export jobs
                // follow.
                queuedItemCount = EdaCase.ExportQueue.QueueForExport(Export.ID, procSessId);

                Log.Info($"{queuedItemCount.ToString("N0")} items queued for export");

                IJobsModel jobsModel = EdaCase.JobsModel;

                // With nothing queued the export is marked Complete; only EmailOleReload still
                // gets the prep and check jobs, every other type just logs that nothing was found.
                if (queuedItemCount == 0)
                {
                    ExportsModel.UpdateState(Export.ID, ExportState.Complete);

                    if (Export.Type == ExportType.EmailOleReload)
                    {
                        jobsModel.AddJob(Activities.MarkReadyForPrep, Export.ID, "", procSessId);
                        jobsModel.AddJob(Activities.CheckExport, 0, "", procSessId);
                    }
                    else
                    {
                        Log.Info($"Export halted because nothing was found to export.");
                    }

                    return;
                }
                if (CheckForCancel())
                {
                    return;
                }

                // The near-duplicate comparison job is added ahead of the type-specific job when
                // the config contains near-duplicate fields.
                if (Export.GetExportConfig().ContainsNearDupeFields)
                {
                    jobsModel.AddJob(Activities.CompareDocumentsToRoot, Export.ID, "", procSessId);
                }

                // Discovery adds ExportProcessor, EmailOleReload adds PostExportCustomCode, and
                // Production and Folder first move to ExportedAssigningControlNumbers and then add
                // FinalExportRendering; any other type adds no type-specific job here.
                switch (Export.Type)
                {
                    case ExportType.Discovery:
                    {
                        jobsModel.AddJob(Activities.ExportProcessor, Export.ID, "", procSessId);
                        break;
                    }
                    case ExportType.EmailOleReload:
                    {
                        jobsModel.AddJob(Activities.PostExportCustomCode, Export.ID, "", procSessId);
                        break;
                    }
                    case ExportType.Production:
                    case ExportType.Folder:
                    {
                        ExportsModel.UpdateState(Export.ID, ExportState.ExportedAssigningControlNumbers);
                        jobsModel.AddJob(Activities.FinalExportRendering, Export.ID, "", procSessId);
                        break;
                    }
                }

                // Every non-privilege export with queued items gets these two jobs; CheckExport is
                // added with id 0 rather than this export's id.
                jobsModel.AddJob(Activities.MarkReadyForPrep, Export.ID, "", procSessId);
                jobsModel.AddJob(Activities.CheckExport, 0, "", procSessId);
                Log.Info($"Export generation complete, total time elapsed: " + (DateTime.Now - _exportStarted).ToString());
            }
            catch (Exception e)
            {
                // The failure is recorded on the export before logging, and the exception is
                // rethrown so the caller also sees it.
                ExportsModel.ExportFailed(Export.ID, e);
                Log.Critical($"Export generation failed. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        #endregion

        #region Methods - Private

        /// <summary>
        /// Logs elapsed time when a cancel is seen; callers return or break out of their loop on
        /// true.
        /// </summary>
        private bool CheckForCancel()
        {
            if (Cancelled)
            {
                Log.Info($"Export generation canceled, total time elapsed: " + (DateTime.Now - _exportStarted).ToString());
                return true;
            }
            return false;
        }

        private void ConfigureNumbering()
        {
            // Assigned on the Numbering type itself, so the setting applies to every later
            // Numbering call, including Increment and AddAttachNumbering in WriteExportables.
            Numbering.IsAlphaNumericNumberingEnabled = Export.GetExportConfig().AlphaNumericNumbering;
        }

        /// <summary>
        /// Adds all thread members of the given emails to the selection. When duplicates are
        /// excluded, only the added members are filtered, so nothing from the original ids is ever
        /// dropped; e.g. ids {5} with thread {5,6,7} where 7 is a duplicate give
        /// RemoveDuplicates({6,7}) = {6}, then {6,5}.
        /// </summary>
        private IEnumerable<int> ExpandEmailThreadIds(IEnumerable<int> ids, bool removeDuplicatesFromEmailThreads)
        {
            var expandedIds = EmailThreadingProjectFactory.Create(EdaCase).GetInventoryIdsOfThreadMembers(ids);

            if (removeDuplicatesFromEmailThreads)
            {
                var cleanedMembers = expandedIds.Except(ids); //Performance Note: Inclusion lists are very small, so the below is faster than it seems

                return RemoveDuplicates(cleanedMembers).Concat(ids).Distinct();
            }

            return expandedIds.Concat(ids).Distinct();
        }

        /// <summary>
        /// Same merge and duplicate handling as ExpandEmailThreadIds, but thread members come from
        /// the email model's conversation id grouping.
        /// </summary>
        private IEnumerable<int> ExpandEmailThreadIdsOnConversationId(IEnumerable<int> ids, bool removeDuplicatesFromEmailThreads)
        {
            var expandedIds = EdaCase.EmailModel.ExpandEmailThreadIdsOnConversationId(ids);

            if (removeDuplicatesFromEmailThreads)
            {
                var cleanedMembers = expandedIds.Except(ids); //Performance Note: Inclusion lists are very small, so the below is faster than it seems

                return RemoveDuplicates(cleanedMembers).Concat(ids).Distinct();
            }

            return expandedIds.Concat(ids).Distinct();
        }

        /// <summary>
        /// Privilege scope: ids tagged with any included tag that are either filtered family roots
        /// or among the container parent ids found for the filters' ignored container file types.
        /// Filtered scope: every filtered family root plus those container parent ids. Any other
        /// scope yields an empty list. E.g. tagged {3,8}, roots {3,5}, container parents {8,9} give
        /// {3,8} for Privilege and {3,5,8,9} for Filtered.
        /// </summary>
        private IList<int> GetCandidateIds()
        {
            IEnumerable<int> candidateIds = new List<int>();

            var cIds = EdaCase.InventoryItemModel.GetInventoryParentIdsWithFileTypes(EdaCase.FiltersModel.Filters.IgnoredContainerFileTypes);

            ExportConfig exportConfig = this.Export.GetExportConfig();
            if (exportConfig.ExportScope == ExportScopes.Privilege)
            {
                List<int> privIds = new List<int>();
                IList<Tag> allTags = TaggingModel.GetAllTags();

                // Tag ids with no matching tag are skipped without error.
                foreach (int tagId in exportConfig.IncludedTagIds)
                {
                    Tag tag = allTags.FirstOrDefault(t => t.ID == tagId);

                    if (tag != null)
                    {
                        privIds.AddRange(TaggingModel.GetTaggedInventoryItemIds(tag));
                    }
                }

                var fidPrivIds = privIds.Intersect(cIds); //Performce Note: Very fast due to small lists.


                // Tagged items that are not filtered family roots are kept only when they appear
                // among the container parent ids.
                var xFamilyRootIds = EdaCase.InventoryItemModel.GetFilteredFamilyRootIds();

                candidateIds = privIds.Intersect(xFamilyRootIds);

                candidateIds = candidateIds.Union(fidPrivIds);
            }
            else if (exportConfig.ExportScope == ExportScopes.Filtered)
            {
                candidateIds = EdaCase.InventoryItemModel.GetFilteredFamilyRootIds();
                candidateIds = candidateIds.Union(cIds);
            }

            return candidateIds.Distinct().ToList();
        }

        /// <summary>
        /// Thread expansion happens only when the export config asks for emails in thread; the case
        /// setting then picks Advanced over the ConversationId fallback.
        /// </summary>
        private EmailThreadingModes GetEmailThreadingMode()
        {
            if (Export.GetExportConfig().IncludeEmailsInThread)
            {
                return EdaCase.Properties.EmailThreadingEnabled ? EmailThreadingModes.Advanced : EmailThreadingModes.ConversationId;
            }
            return EmailThreadingModes.None;
        }

        /// <summary>
        /// Returns the ids produced by GetInventoryItemFamilyParentIds for every item carrying an
        /// excluded tag. It returns an empty list outside Privilege scope or when no excluded tag
        /// yields any item, and skips the lookup in that case.
        /// </summary>
        private ICollection<int> GetExcludedIds()
        {
            if (Export.GetExportConfig().ExportScope != ExportScopes.Privilege)
            {
                return new List<int>(0);
            }

            List<int> privIds = new List<int>();
            IList<Tag> allTags = TaggingModel.GetAllTags();

            foreach (int tagId in Export.GetExportConfig().ExcludedTagIds)
            {
                Tag tag = allTags.FirstOrDefault(t => t.ID == tagId);

                if (tag != null)
                {
                    privIds.AddRange(TaggingModel.GetTaggedInventoryItemIds(tag));
                }
            }

            if (privIds.Count <= 0)
            {
                ICollection<int> affectedFamilyParentIds = new List<int>(0);
                return affectedFamilyParentIds;
            }

            return EdaCase.InventoryItemModel.GetInventoryItemFamilyParentIds(privIds);
        }

        /// <summary>
        /// Builds store details on the first request for a mail store id and serves later requests
        /// from the cache, which lives for one WriteExportables call. Throws ExportException when
        /// the store's inventory item is missing, which ends the whole generation through the outer
        /// catch.
        /// </summary>
        private MailStoreExportable GetParentMailStore(Exportable inventoryItemInfo, Dictionary<int, MailStoreExportable> cache)
        {
            MailStoreExportable mailStoreExportable = new MailStoreExportable();

            if (!cache.ContainsKey(inventoryItemInfo.MailStoreId))
            {
                InventoryItem inventoryItem = EdaCase.InventoryItemModel.GetInventoryItem(inventoryItemInfo.MailStoreId);

                if (inventoryItem == null)
                {
                    throw new ExportException("Unable to locate mailstore id: " + inventoryItemInfo.MailStoreId + ", parent of inventory item: " +
                                                  inventoryItemInfo.CompositeName);
                }

                MailStoreCacheData cacheData = EdaCase.MailStoreModel.GetMailStoreCacheData(inventoryItemInfo.MailStoreId);

                // Uses the cached copy under the case home directory when one exists, otherwise
                // the store's original directory entry path joined with its filename.
                mailStoreExportable.FullPath = cacheData.IsCached
                    ? Path.Combine(EdaCase.HomeDir, cacheData.CachePath)
                    : Path.Combine(EdaCase.DirectoryEntryModel.GetDirectoryEntry(inventoryItem.DirectoryId).Path, inventoryItem.Filename);

                // A missing store file is only logged; its items are still written with a URI that
                // points at the missing path.
                if(!mailStoreExportable.FullPath.Exists())
                {
                    Log.Error($"Mail store file not found, Id: {inventoryItemInfo.MailStoreId}, path: {mailStoreExportable.FullPath}. Items in this mail store will fail to extract native files.");
                }

                mailStoreExportable.Lvl = inventoryItem.Lvl;
                mailStoreExportable.StoreType = (FileCategory)inventoryItem.FileCat;
                mailStoreExportable.FileType = inventoryItem.FileType;
                // Taken from the item's Decrypted value; ExportUriDesignation reads it to choose
                // the OST designation for Outlook stores.
                mailStoreExportable.IsPasswordProtected = inventoryItem.Decrypted;

                cache.Add(inventoryItemInfo.MailStoreId, mailStoreExportable);
            }
            else
            {
                mailStoreExportable = cache[inventoryItemInfo.MailStoreId];
            }

            return mailStoreExportable;
        }

        /// <summary>
        /// The lists of non-archive container and archive file types are passed so GetExportables
        /// can tell containers apart. The result is materialized so WriteExportables can index it
        /// and report its count.
        /// </summary>
        private List<Exportable> GetSortedExportables(IEnumerable<int> ids, ExportConfig.ExportSetOrderBy[] orderBys, ExportConfig.EmailItemOrderBy sentDateSortOrder, Dictionary<int, FamilyExportNumber> familyExports)
        {
            return EdaCase.ExportItemsModel.GetExportables(familyExports, Export, ids, orderBys: orderBys, sentDateSortOrder: sentDateSortOrder, forensicImageAndMailstoreFileTypes: IXVARO.Eda.Util.Dps.NonArchiveContainerFileTypes, archiveFileTypes: IXVARO.Eda.Util.Dps.ArchiveFileTypes).ToList();
        }

        /// <summary>
        /// Builds the native-file URI for an email inside a mail store: the store designation and
        /// full path, then either an item offset and entry id (Mbox and Dbx) or the email's folder
        /// path within the store and its entry id.
        /// </summary>
        private string GetStoreBasedEmailFileUri(Exportable inventoryItemInfo, MailStoreExportable store)
        {
            if (store.StoreType == FileCategory.Mbox || store.StoreType == FileCategory.Dbx)
            {
                //If the source was mbox, we need to pass the email entry ID as the message number and unique ID.

                return string.Format("{0}{1}?Item#{2}:{3}", store.ExportUriDesignation, store.FullPath, inventoryItemInfo.EmbedOffset,
                                     inventoryItemInfo.EmailEntryID);
            }

            // Drops the composite name segments up to and including the store itself; e.g. a store
            // at Lvl 0 with composite name "a.pst?Inbox?Sub?msg" leaves "Inbox?Sub?msg" before the
            // directory part is taken.
            string mailStoreFilename = string.Join("?", inventoryItemInfo.CompositeName.Split('?').Skip(store.Lvl + 1)).GetDirectoryNameSafe();

            return string.Format("{0}{1}?{2}?{3}", store.ExportUriDesignation, store.FullPath, mailStoreFilename, inventoryItemInfo.EmailEntryID);
        }

        /// <summary>
        /// True only when deduplication is enabled on the case and the duplicates filter definition
        /// explicitly sets IncludeItems to false; a missing filter, a missing definition or a null
        /// IncludeItems all count as including duplicates.
        /// </summary>
        private bool IsExcludeDuplicates()
        {
            if(!EdaCase.Properties.DeduplicationEnabled)
            {
                return false;
            }

            var filter = EdaCase.FiltersModel.Filters.DuplicatesFilter;

            if (filter != null)
            {
                var filterDef = filter.GetFilterDefinition();

                if(filterDef != null)
                {
                    return !filterDef.IncludeItems.GetValueOrDefault(true);
                }
            }
            return false;
        }

        /// <summary>
        /// Tags are burned for every export type, while export location ids are assigned only for
        /// types other than Privilege and Folder and only once, when the config does not yet mark
        /// them as assigned.
        /// </summary>
        private void PrepareCaseForExport()
        {
            var sw = Stopwatch.StartNew();

            sw.Restart();
            TaggingModel.BurnInventoryItemTags();
            Log.Info($"Burn group tags took: {sw.Elapsed.ToString()}");

            ExportConfig exportConfig = Export.GetExportConfig();

            if (Export.Type != ExportType.Privilege && Export.Type != ExportType.Folder && !exportConfig.ExportLocationsAssigned)
            {
                ExportsModel.AssignExportLocationIds(Export);
            }
        }

        private IEnumerable<int> RemoveDuplicates(IEnumerable<int> ids)
        {
            return EdaCase.InventoryItemModel.FilterOutDuplicatesFromList(ids);
        }

        /// <summary>
        /// Nothing is reset when duplicates are excluded or no hashes were gathered.
        /// </summary>
        private void ResetExportDuplicates(ICollection<string> dupHashes, bool excludeDuplicates)
        {
            if (excludeDuplicates || !dupHashes.Any())
            {
                return;
            }
            EdaCase.ExportItemsModel.ResetExportDuplicates(dupHashes, Export.ID);
        }

        /// <summary>
        /// Decides what to export for candidates that sit inside archives, forensic images or mail
        /// stores. Legacy mode maps each candidate to its InventoryPid. Otherwise each family is
        /// handled once: the container is exported whole, or its children are exported, or nothing
        /// is added when part of the family is already exported or selected. Mail store entries are
        /// never added to the result.
        /// </summary>
        private List<int> ResolveArchiveExportables(HashSet<int> filter, HashSet<int> excludedIds, HashSet<int> previouslyExportedIds)
        {
            //Pass one resolves the highest level archives.

            Log.Debug("Resolving archive exportables");

            ICollection<ArchiveExportable> allArchiveExportables;
            try
            {
                // The list covers all archive and forensic image entries with their descendants; a
                // failure to load it is logged as critical and rethrown.
                allArchiveExportables = EdaCase.InventoryItemModel.GetArchiveExportables(FileCats.ArchiveFileCats, FileCats.ForensicImageFileCats);
                Log.Debug($"Identified {allArchiveExportables.Count.ToString()} level 0 archives and descendants.");
            }
            catch (Exception ex)
            {
                Log.Critical($"Fatal error getting list of archive exportables: {ex.ToLogMessage()}");
                throw;
            }

            if (EdaCase.Properties.LegacyArchiveExport)
            {
                Log.Debug("Using legacy archive export mode");
                // Legacy mode: every candidate found in the archive list contributes its
                // InventoryPid, with duplicates removed.
                return allArchiveExportables.Join(filter, id => id.Id, f_id => f_id, (id, f_id) => id.InventoryPid).Distinct().ToList();
            }

            //We need any given exported descendant of the filter to bring its entire family to the export, so select distinct InventoryPids.
            IOrderedEnumerable<ArchiveExportable> filteredExportableArchiveContainers = allArchiveExportables.Join(filter, a => a.Id, f => f, (a, f) => a).OrderBy(a => a.Pid);
            Log.Debug($"Identified {filteredExportableArchiveContainers.Count()} filtered exportables");

            // Items in the Exclude filter state are skipped when children are exported
            // individually.
            ICollection<int> excludedStateIds = EdaCase.InventoryItemModel.GetInventoryIdsWithFilterState(InventoryItemFilterState.Exclude, false);

            HashSet<int> excludes = new HashSet<int>(excludedStateIds);
            Log.Debug($"Exclude count: " + excludes.Count.ToString());

            // Holds the family parent ids already handled, so each family is resolved at most once
            // even when several candidates belong to it.
            var exportedFamilyPidsHashSet = new HashSet<int>();
            // Tracks every id already made exportable, including mail stores, so nothing is added
            // twice.
            var exportedIds = new HashSet<int>();
            var result = new List<int>();

            // Mail stores are marked as seen but never added to the result.
            void makeExportable(ArchiveExportable exportable)
            {
                try
                {
                    if (!exportedIds.Contains(exportable.Id))
                    {
                        exportedIds.Add(exportable.Id);
                        if (!exportable.FileCat.IsMailStore())
                        {
                            result.Add(exportable.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error making archive {exportable.Id.ToString()} exportable: {ex.Message}");
                    throw;
                }
            }

            // Walks the direct children of a container, skipping rows that are their own parent
            // and items in the Exclude state. Emails are added without descending into them; other
            // children with children are searched recursively; leaf children are added unless they
            // are mail stores.
            void makeChildrenExportable(int id)
            {
                try
                {
                    foreach (ArchiveExportable child in allArchiveExportables.Where(a => a.Pid == id && a.Pid != a.Id))
                    {
                        if (excludes.Contains(child.Id))
                        {
                            continue;
                        }

                        if (child.FileCat.IsEmail())
                        {
                            makeExportable(child);
                        }
                        else if (child.HasChildren)
                        {
                            makeChildrenExportable(child.Id);
                        }
                        else
                        {
                            if(!child.FileCat.IsMailStore())
                            {
                                makeExportable(child);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error making children of {id.ToString()} exportable: {ex.Message}");
                    throw;
                }
            }
            
            // True when some direct child that is not excluded is already in this export or is a
            // candidate. When a child is itself a container, the result of searching inside it is
            // returned directly.
            bool hasChildrenInExport(int id)
            {
                try
                {
                    foreach (ArchiveExportable item in allArchiveExportables.Where(i => i.Pid == id && i.Id != id))
                    {
                        if (item.FileCat.IsArchiveOrForensicImage() || item.FileCat.IsMailStore())
                        {
                            return hasChildrenInExport(item.Id);
                        }
                        else if (previouslyExportedIds.Contains(item.Id) || filter.Contains(item.Id))
                        {
                            if (!excludedIds.Contains(item.Id))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error looking for exportable children of item {id.ToString()}: {ex.Message}");
                    throw;
                }
            }

            try
            {
                foreach (ArchiveExportable item in filteredExportableArchiveContainers)
                {
                    // Candidates are ordered by Pid, and only the first candidate met for each
                    // family decides what that family contributes.
                    if (exportedFamilyPidsHashSet.Contains(item.FamilyPid))
                    {
                        continue;
                    }

                    exportedFamilyPidsHashSet.Add(item.FamilyPid);

                    ArchiveExportable parent = item;

                    // For a family member, the family parent is looked up in the archive list; if
                    // it is absent, the family is logged and skipped.
                    if (item.Id != item.FamilyPid)
                    {
                        parent = allArchiveExportables.FirstOrDefault(f => f.Id == item.FamilyPid);

                        if (parent == null)
                        {
                            Log.Error($"Fail in getting family parent of {item.Id.ToString()}.  Expected {item.FamilyPid.ToString()}, got nothing.");
                            continue;
                        }
                    }

                    if (parent.HasChildren)
                    {
                        if (parent.FileCat.IsArchiveOrForensicImage() || parent.FileCat.IsMailStore())
                        {
                            ArchiveExportable child;

                            // When the candidate is the family parent itself, its first child in
                            // the list stands in for it; a family with no child found is skipped.
                            if (item.Id == parent.Id)
                            {
                                //This will only happen when the given item's family parent is itself.
                                child = allArchiveExportables.FirstOrDefault(a => a.Pid == parent.Id);

                                if (child == null)
                                {
                                    Log.Warning($"Fail in getting child of {parent.Id.ToString()}");
                                }
                            }
                            else
                            {
                                child = item;
                            }

                            if (child == null)
                            {
                                continue;
                            }

                            // A child whose FamilyPid equals its InventoryPid causes the whole
                            // container to be exported.
                            if (child.FamilyPid == child.InventoryPid)
                            {
                                makeExportable(parent);
                                continue;
                            }

                            // Nothing is added for this container when part of it is already in
                            // the export or among the candidates.
                            if (hasChildrenInExport(parent.Id))
                            {
                                continue;
                            }
                            else
                            {
                                makeChildrenExportable(parent.Id);
                                continue;
                            }
                        }
                    }
                    // Reached for parents without children or parents that are not containers; the
                    // parent itself is exported.
                    makeExportable(parent);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"General failure resolving exportables: {ex.ToLogMessage()}");
                throw;
            }

            try
            {
                return result.Distinct().ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Failure finalizing results: ", ex.ToLogMessage());
                throw;
            }
        }

        /// <summary>
        /// Runs all five resolvers on the same candidate set, times each, and merges their output
        /// with duplicates removed; e.g. an id returned by both the top-level and archive resolvers
        /// appears once, in the position of its first occurrence.
        /// </summary>
        private List<int> ResolveCandidateIds(HashSet<int> candidateIds, HashSet<int> excludedIds, HashSet<int> previouslyExportedIds)
        {
            Stopwatch sw = Stopwatch.StartNew();

            var outToplevel = ResolveTopLevelExportables(candidateIds);

            Log.Info($"[ResolveTopLevelExportables] took: {sw.Elapsed.ToString()} yielding: {outToplevel.Count.ToString("N0")}");

            sw.Restart();
            var outLooseEmails = ResolveLooseEmailAndCompoundDocumentExportables(candidateIds);
            Log.Info($"[ResolveLooseEmailExportables] took: {sw.Elapsed.ToString()} yielding: {outLooseEmails.Count.ToString("N0")}");

            sw.Restart();
            var outMailstoreExportables = ResolveMailstoreExportables(candidateIds);
            Log.Info($"[ResolveMailstoreExportables] took: {sw.Elapsed.ToString()} yielding: {outMailstoreExportables.Count.ToString("N0")}");

            sw.Restart();
            var outArchiveExportables = ResolveArchiveExportables(candidateIds, excludedIds, previouslyExportedIds);
            Log.Info($"[ResolveArchiveExportables] took: {sw.Elapsed.ToString()} yielding: {outArchiveExportables.Count.ToString("N0")}");

            sw.Restart();
            var outUfdrExportables = ResolveUfdrExportables(candidateIds);
            Log.Info($"[ResolveUfdrExportables] took: {sw.Elapsed.ToString()} yielding: {outUfdrExportables.Count.ToString("N0")}");

            List<int> result = new List<int>();

            result.AddRange(outToplevel);
            result.AddRange(outLooseEmails);
            result.AddRange(outMailstoreExportables);
            result.AddRange(outArchiveExportables);
            result.AddRange(outUfdrExportables);

            return result.Distinct().ToList();
        }

        /// <summary>
        /// Candidates that are loose emails or compound documents are replaced by their family
        /// parent ids; e.g. a candidate attachment 42 in family 40 yields 40.
        /// </summary>
        private List<int> ResolveLooseEmailAndCompoundDocumentExportables(HashSet<int> filter)
        {
            IEnumerable<int> looseEmailsAndCompoundDocuments = FileCategoryExtensions.LooseEmailCategories.Concat(FileCategoryExtensions.CompoundDocumentCategories).Select(x => (int)x);

            return EdaCase.InventoryItemModel
                .GetItemsWithFileCategories(looseEmailsAndCompoundDocuments)
                .Join(filter, m_id => m_id.InventoryId, id => id, (m_id, id) => m_id.FamilyParentId)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Candidates whose category is a mail store category are replaced by their family parent
        /// ids.
        /// </summary>
        private List<int> ResolveMailstoreExportables(HashSet<int> filter)
        {
            return EdaCase.InventoryItemModel
                .GetItemsWithFileCategories(FileCats.MailStoreFileCats)
                .Join(filter, m_id => m_id.InventoryId, id => id, (m_id, id) => m_id.FamilyParentId)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Candidates outside every container category are returned as they are, without mapping to
        /// family parents.
        /// </summary>
        private List<int> ResolveTopLevelExportables(HashSet<int> filter)
        {
            ICollection<int> topLevelExportables = EdaCase.InventoryItemModel
                .GetItemIdsNotInFileCategories(FileCats.ContainerFileCats);

            return Enumerable.ToList(filter.Intersect(topLevelExportables));
        }

        /// <summary>
        /// Candidates in UFDR categories are replaced by their family parent ids, with duplicates
        /// removed.
        /// </summary>
        private List<int> ResolveUfdrExportables(HashSet<int> filter)
        {
            return EdaCase.InventoryItemModel
                .GetItemsWithFileCategories(FileCats.UfdrFileCats)
                .Where(item => filter.Contains(item.InventoryId))
                .Select(item => item.FamilyParentId)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Serializes the operation, counts and message into one detail string stored on the
        /// export, replacing the previous detail.
        /// </summary>
        private void UpdateDetail(int exportId, ExportOperations operation, int total, int processed, string message)
        {
            string detailStr = ExportDetail.Serialize(new ExportDetail
            {
                Operation = operation,
                Total = total,
                Processed = processed,
                Message = message
            });

            ExportsModel.UpdateDetail(exportId, detailStr);
        }

        /// <summary>
        /// Turns each exportable into an ExportItem row with an export number, file URI and
        /// ordinal, commits rows in batches of CommitBatchSize, and saves the advanced numbering
        /// seed back to the export config. Mail stores, forensic images, segment files and UFDR
        /// items get no row. Duplicate hashes are gathered into dupHashes for the caller.
        /// </summary>
        private void WriteExportables(List<Exportable> exportablesIn, HashSet<string> dupHashes, bool excludeDuplicates,
            Dictionary<int, FamilyExportNumber> familyExportNumbers)
        {
            Log.Info("Writing exportables to database");

            // Holds the most recently used store so consecutive items from one store reuse it; the
            // cache handles items whose store changes back and forth.
            MailStoreExportable mailStore = new MailStoreExportable();
            Dictionary<int, MailStoreExportable> cache = new Dictionary<int, MailStoreExportable>();
            // Per trimmed hash, stays true only while every written item with that hash is a
            // duplicate; e.g. duplicate flags true then false for one hash leave false.
            Dictionary<string, bool> expandedItemDuplicateRollup = new Dictionary<string, bool>();

            Stopwatch sw2 = Stopwatch.StartNew();
            List<ExportItem> exportItems = new List<ExportItem>(CommitBatchSize);
            int totalExportCount = 0;
            int processed = 0;

            ExportConfig exportConfig = Export.GetExportConfig();
            // Starts at the config's seed and advances each time a new number is handed out; the
            // final value is written back to the config.
            string nextPstExportNumber = exportConfig.NumberingSeed;
            bool numberAttachments = exportConfig.NumberAttachments;
            ExportType exportType = Export.Type;
            IExportItemsModel itemsModel = EdaCase.ExportItemsModel;
            // Ordinals continue from the export's last ordinal, e.g. last 120 gives the next item
            // 121. A zero means ordinals were never assigned, so they are assigned before the
            // value is read again.
            int lastOrdinal = itemsModel.GetLastOrdinal(Export.ID);

            if (lastOrdinal == 0)
            {
                itemsModel.AssignOrdinals(Export.ID);
                lastOrdinal = itemsModel.GetLastOrdinal(Export.ID);
            }

            // One location id is used for every row written in this run.
            int locationId = ExportsModel.GetExportLocationId(Export);

            // Each source's state is changed only the first time one of its items is written in
            // this run.
            HashSet<int> changedSources = new HashSet<int>();

            Dictionary<int, int> attachCountsByFamily = null;

            // Counts attachments per family for this run; e.g. family 10 with items 10, 11 and 12
            // counts 2.
            if (numberAttachments)
            {
                attachCountsByFamily = new Dictionary<int, int>();
                foreach (Exportable exportable in exportablesIn)
                {
                    //If the Id and FamilyPid do not match then it's an attachment.
                    if (exportable.FamilyPid != exportable.Id)
                    {
                        int count;
                        attachCountsByFamily.TryGetValue(exportable.FamilyPid, out count);
                        attachCountsByFamily[exportable.FamilyPid] = count + 1;
                    }
                }
            }

            ISourceModel exportSourceModel = EdaCase.SourceModel;

            for (int i = 0; i < exportablesIn.Count; i++)
            {
                Exportable inventoryItemInfo = exportablesIn[i];

                processed++;
                string mailStoreFilename = string.Empty;
                string exportNumber = inventoryItemInfo.ExportNumber;
                FileCategory originator = (FileCategory)inventoryItemInfo.Originator;
                FileCategory parentCategory = (FileCategory)inventoryItemInfo.ParentCat;
                FileCategory fileCategory = (FileCategory)inventoryItemInfo.FileCat;

                // Processed still counts skipped items, so reported progress tracks the whole
                // input list.
                if (!fileCategory.IsMailStore() && !fileCategory.IsForensicImage() && !fileCategory.IsForensicImageSegmentFile() && !fileCategory.IsUfdr())
                {
                    switch (exportType)
                    {
                        case ExportType.Privilege:
                            break;

                        case ExportType.Folder:
                            break;

                        default:
                        {
                            if (numberAttachments)
                            {
                                FamilyExportNumber familyExport;
                                // An entry may already exist from GetExportables or an earlier
                                // item of the family; a new entry starts from the item's own
                                // export number.
                                if (!familyExportNumbers.TryGetValue(inventoryItemInfo.FamilyPid, out familyExport))
                                {
                                    familyExport = new FamilyExportNumber
                                    {
                                        ExportNumber = exportNumber,
                                        NextAttachNumber = 0,
                                        AttachCount = 0
                                    };
                                }

                                // The attachment total is fixed once per family: this run's
                                // attachment count plus attachments numbered earlier; e.g.
                                // NextAttachNumber 3 with 2 new attachments gives 2 + 2 = 4.
                                if (familyExport.AttachCount == 0)
                                {
                                    int attachCount = 0;
                                    int count;
                                    if (attachCountsByFamily != null && attachCountsByFamily.TryGetValue(inventoryItemInfo.FamilyPid, out count))
                                    {
                                        attachCount = count;
                                    }
                                    familyExport.AttachCount = attachCount +
                                                               (familyExport.NextAttachNumber > 0 ? familyExport.NextAttachNumber - 1 : 0);
                                }

                                // Only a family parent with no number draws from the seed;
                                // attachments never advance it.
                                if (inventoryItemInfo.FamilyPid == inventoryItemInfo.Id && string.IsNullOrWhiteSpace(exportNumber))
                                {
                                    familyExport.ExportNumber = nextPstExportNumber;
                                    nextPstExportNumber = Numbering.Increment(nextPstExportNumber);
                                }

                                // When the family has attachments, every member, including the
                                // parent first, gets an attachment suffix from the running
                                // NextAttachNumber; otherwise all members share the bare family
                                // number.
                                exportNumber = familyExport.AttachCount > 0
                                    ? Numbering.AddAttachNumbering(familyExport.ExportNumber, familyExport.NextAttachNumber++,
                                                                   familyExport.AttachCount)
                                    : familyExport.ExportNumber;

                                // Written back so the next member of the family sees the advanced
                                // NextAttachNumber and the fixed AttachCount.
                                familyExportNumbers[inventoryItemInfo.FamilyPid] = familyExport;
                            }
                            else if (string.IsNullOrWhiteSpace(exportNumber))
                            {
                                // Without attachment numbering, each item lacking a number takes
                                // the next seed value; items that already have a number keep it.
                                exportNumber = nextPstExportNumber;
                                nextPstExportNumber = Numbering.Increment(nextPstExportNumber);
                            }
                        }
                            break;
                    }

                    // Privilege URIs: items in mail stores point into the store; items below Lvl 0
                    // whose originator is an archive or forensic image get an ARC: or IMG: URI
                    // carrying the full composite name; Lvl 0 items get their plain path; other
                    // items get an empty URI.
                    if (exportType == ExportType.Privilege)
                    {
                        //Hydrate mailstore if needed
                        if (inventoryItemInfo.MailStoreId > 0)
                        {
                            if (mailStore.Id != inventoryItemInfo.MailStoreId)
                            {
                                // GetParentMailStore serves repeat requests for a store from the
                                // cache.
                                mailStore = GetParentMailStore(inventoryItemInfo, cache);
                            }

                            mailStoreFilename = GetStoreBasedEmailFileUri(inventoryItemInfo, mailStore);
                        }
                        else
                        {
                            if (originator.IsArchiveOrForensicImage() && inventoryItemInfo.Lvl > 0)
                            {
                                var filenameTranslation = inventoryItemInfo.CompositeName.Split('?');
                                var file = filenameTranslation.FirstOrDefault();
                                string isoString = (originator.IsArchive() ? "ARC:" : "IMG:");

                                mailStoreFilename = $"{isoString}//{Path.Combine(inventoryItemInfo.Path, file)}?{inventoryItemInfo.CompositeUri}|{inventoryItemInfo.CompositeName}";
                            }
                            else if (inventoryItemInfo.Lvl == 0)
                            {
                                mailStoreFilename = Path.Combine(inventoryItemInfo.Path, inventoryItemInfo.Filename);
                            }
                        }
                    }

                    // Discovery URIs follow the privilege pattern but test the parent category
                    // instead of the originator and keep only the composite segments from Lvl - 1
                    // onward; Lvl 0 items outside mail stores get no URI. Other export types write
                    // an empty URI.
                    if (exportType == ExportType.Discovery)
                    {
                        if (inventoryItemInfo.MailStoreId > 0)
                        {
                            //Hydrate mailstore if needed
                            if (mailStore.Id != inventoryItemInfo.MailStoreId)
                            {
                                mailStore = GetParentMailStore(inventoryItemInfo, cache);
                            }

                            mailStoreFilename = GetStoreBasedEmailFileUri(inventoryItemInfo, mailStore);
                        }
                        else
                        {
                            if (parentCategory.IsArchiveOrForensicImage() && inventoryItemInfo.Lvl > 0)
                            {
                                var filenameTranslation = inventoryItemInfo.CompositeName.Split('?');
                                var file = filenameTranslation[0];
                                // E.g. Lvl 2 with segments [a.zip, b.zip, c.doc] skips one segment
                                // and yields "b.zip?c.doc".
                                var container = string.Join("?", filenameTranslation.Skip(inventoryItemInfo.Lvl - 1));
                                string isoString = (parentCategory.IsArchive() ? "ARC:" : "IMG:");

                                mailStoreFilename = $"{isoString}//{Path.Combine(inventoryItemInfo.Path, file)}?{inventoryItemInfo.CompositeUri}|{container}";
                            }                            
                        }                        
                    }

                    //Only update the pending duplicate assignments if we will be updating the status on export.
                    if (!excludeDuplicates && !string.IsNullOrWhiteSpace(inventoryItemInfo.Hash))
                    {
                        // Trimmed so hashes that differ only by surrounding whitespace roll up
                        // together.
                        string hash = inventoryItemInfo.Hash.Trim();

                        bool existing;
                        if (expandedItemDuplicateRollup.TryGetValue(hash, out existing))
                        {
                            expandedItemDuplicateRollup[hash] = existing && inventoryItemInfo.IsDuplicate;
                        }
                        else
                        {
                            expandedItemDuplicateRollup[hash] = inventoryItemInfo.IsDuplicate;
                        }
                    }

                    // Incremented only for rows actually written, so ordinals have no gaps for
                    // skipped categories.
                    lastOrdinal++;

                    ExportItem exportItem = new ExportItem
                    {
                        ExportID = Export.ID,
                        InventoryItemID = inventoryItemInfo.Id,
                        IsExported = false, //Indicates that the item is written out to the ExportItems table.  The actual item will be exported by the ExportSetWriter.
                        FileUri = mailStoreFilename,
                        ExpandedCountExpected = 0,
                        ExpandedCountActual = 0,
                        ErrorCount = 0,
                        ExportNumber = string.IsNullOrWhiteSpace(exportNumber) ? null : exportNumber,
                        ExportLocationId = locationId,
                        Ordinal = lastOrdinal
                    };

                    exportItems.Add(exportItem);

                    // HashSet.Add returns true only the first time a source is seen, so each
                    // source is set to OCRComplete once per run.
                    if (changedSources.Add(inventoryItemInfo.Source))
                    {
                        exportSourceModel.ChangeSourceState(inventoryItemInfo.Source, SourceState.OCRComplete);
                    }

                    // After each full batch the rows are committed, progress is reported and
                    // cancellation is checked; a cancel breaks the loop but the code below still
                    // stores the seed and the buffered rows.
                    if (exportItems.Count >= CommitBatchSize)
                    {
                        itemsModel.AddExportItems(exportItems);

                        totalExportCount += exportItems.Count;
                        Log.Info($"Batch complete - records written: {exportItems.Count.ToString("N0")}");
                        UpdateDetail(Export.ID, ExportOperations.Generate, exportablesIn.Count, processed, _progressMsg);
                        exportItems.Clear();

                        if (CheckForCancel())
                        {
                            break;
                        }
                    }
                }
            }

            //Add any remaining dupe hashes we tracked in a previous export.
            dupHashes.UnionWith(expandedItemDuplicateRollup.Where(x => x.Value).Select(x => x.Key));

            // Saving the advanced seed lets a later run continue numbering where this one stopped.
            exportConfig.NumberingSeed = nextPstExportNumber;
            Export.SetExportConfig(exportConfig);
            ExportsModel.UpdateConfig(Export);

            //At the end of this section, this all goes to the database.
            if (exportItems.Count > 0)
            {
                itemsModel.AddExportItems(exportItems);

                totalExportCount += exportItems.Count;
                Log.Info($"Batch complete - records written: {exportItems.Count.ToString("N0")}");

                UpdateDetail(Export.ID, ExportOperations.Generate, exportablesIn.Count, processed, _progressMsg);
                exportItems.Clear();
            }

            //When we get here, the data is persisted to case.
            Log.Info("Write phase has completed. Elapsed: " + sw2.Elapsed);

            Log.Info($"{totalExportCount.ToString("N0")} Inserts were executed in this export session.");

            Stopwatch sw3 = Stopwatch.StartNew();
            // Expected expanded counts are computed after every row is stored, so they cover all
            // of this run's items.
            itemsModel.SetExpandedCountExpected(Export.ID, FileCats.ArchiveFileCats, FileCats.ContainerFileCats);
            Log.Info("Calculation of expected expanded counts took: " + sw3.Elapsed);
        }

        #region Nested type: MailStoreExportable

        /// <summary>
        /// Store details cached per mail store id for one WriteExportables call.
        /// </summary>
        private class MailStoreExportable
        {
            #region Properties

            public string ExportUriDesignation
            {
                get
                {
                    if (StoreType == FileCategory.OutlookStore)
                    {
                        if (FileType == WellKnownFileType.MsOutlookOst972002 || FileType == WellKnownFileType.MsOutlookOst20032010 ||
                            FileType == WellKnownFileType.MsOutlookOst2013 || IsPasswordProtected)
                        {
                            return "OST://";
                        }
                        else
                        {
                            return "PST://";
                        }
                    }
                    if (StoreType == FileCategory.LotusNotesStore)
                    {
                        return "NSF://";
                    }
                    if (StoreType == FileCategory.Mbox)
                    {
                        return "MBX://";
                    }
                    if (StoreType == FileCategory.Dbx)
                    {
                        return "DBX://";
                    }
                    return "UNK://";
                }
            }

            public int FileType { get; set; }

            public string FullPath { get; set; }

            public int Id { get; set; }

            public bool IsPasswordProtected { get; set; }

            /// <summary>
            /// Depth of the store item; GetStoreBasedEmailFileUri skips this many segments plus one
            /// from an email's composite name.
            /// </summary>
            public int Lvl { get; set; }

            public FileCategory StoreType { get; set; }

            #endregion
        }

        #endregion

        /// <summary>
        /// None skips thread expansion; ConversationId and Advanced select which expansion method
        /// GenerateExportSet calls.
        /// </summary>
        private enum EmailThreadingModes
        {
            None,

            ConversationId,

            Advanced
        }

        #endregion
    }
}
