using VELMELIA.Logging;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.FileIdentification;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IXVARO.Eda.Filters
{
    /// <summary>
    /// Marks duplicates by hash across the case, scoped to DedupeSession rows whose ProcSessId is 0
    /// or the current session. Every SQL template takes its session id by text replacement of a
    /// placeholder, so each query must be given that replacement before it runs.
    /// </summary>
    public class DeduplicationProvider : DataManagerBase
    {
        public DeduplicationProvider(IEdaCase edaCase, DeduplicationMode dedupMode = DeduplicationMode.Incremental)
            : base(edaCase)
        {
            DedupMode = dedupMode;
            // A timeout of zero means commands wait without limit, because case-wide updates can
            // touch millions of rows.
            CommandTimeout = 0;
            PrepareCommands();
        }

        public DeduplicationMode DedupMode { get; set; }

        public bool IsReprocessing { get; set; }

        /// <summary>
        /// The ProcessingSessionId uniquely identifies hashing/deduping activity.
        /// When a large item, such as an exchange edb, is added to a case, we need to
        /// hash and de-dupe the cloud/items contained within the item as it is
        /// reprocessed.  As we are reprocessing these new items are marked with the
        /// same session id so that we can reprocess the containing items and their
        /// related family members.  While hashing, params are set to restart hashing
        /// and deduping if the processing session id is not equal to zero.  If the
        /// HashProvider/DedupeProvider crashes or is unable to complete due to communication
        /// loss, we aren't concerned as that only results in the items being rehashed and
        /// rededuped.  Next time hashing/deduping is run on the case, the provider will
        /// notice that processing session ids exist, reset their hash/dedupe state, and
        /// start off from there.
        /// </summary>
        public int ProcessingSessionId { get; set; }

        /// <summary>True when a full deduplication of the case is performed</summary>
        private bool IsFullDeduplication
        {
            get { return DedupMode == DeduplicationMode.Full; }
        }

        private SqlCommand _dupParentId = null;
        private SqlCommand _hasDups = null;

        /// <summary>
        /// Records each family's Duplicate flag before deduplication so the export reset can later
        /// find only the families whose flag changed.
        /// </summary>
        private static readonly string CaptureCurrentStateSql = @"
DECLARE @ProcessingSession int = --ProcessingSession--;

UPDATE DS
SET DS.PriorDedupeState = II.Duplicate
FROM [DedupeSession] DS 
    JOIN [InventoryItems] II ON DS.FamilyPid = II.Id
WHERE DS.[ProcSessId] IN (0, @ProcessingSession)
";

        /// <summary>
        /// Runs in batches of 20000 until no rows change; see ExecuteBatchedQuery.
        /// </summary>
        private static readonly string ClearProcessingSessionSql = @"UPDATE TOP(20000) [dbo].[DedupeSession]
               SET [ProcSessId] = 0 
               WHERE [ProcSessId] > 0";

        #region PrimaryDupPriority Sql
        /// <summary>
        /// Custodian-priority pass. Within each hash, the item with the lowest custodian Order
        /// wins, and the lowest Id breaks ties. Example: hash X held by custodians with Order 2 (Id
        /// 10) and Order 1 (Id 40) makes Id 40 primary. A hash seen only once yields no primary and
        /// stays pending. Only child families claimed by the current session are marked, so
        /// ResetNewItemsDuplicatesSql must claim them first.
        /// </summary>
        private static readonly string DeduplicationPrioritiesSql = $@"
            DECLARE @ProcessingSession int = --ProcessingSession--;
            DECLARE @PrimaryDups AS TABLE([FamilyPid] INT ,[Hash] VARCHAR(50));

            -- Get items partitioned/grouped by Hash and ordered by custodian order then inventory Id
            WITH OrderedHashes ([Id], [Hash], RowNumber) AS
            (
                SELECT II.[Id], II.[Hash], ROW_NUMBER() OVER (PARTITION BY II.[Hash] Order by C.[Order], II.[id]) AS 'RowNumber'
                FROM [InventoryItems] II
                    JOIN [Custodians] C ON II.[CustodianId] = C.[Id]
                    JOIN [dbo].[DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
                WHERE II.[DedupStatus] = {(int)FileDedupStatus.ExportableItemPendingDedupe} 
                  AND [Hash] <> ''
                  AND DS.[ProcSessId] IN (0, @ProcessingSession)
            )
            INSERT INTO @PrimaryDups
            SELECT [Id], [Hash]
            FROM OrderedHashes
            WHERE RowNumber = 1 -- first item in OrderedHashes is the primary if it has dups
                AND [Hash] IN (
                    SELECT [Hash]
                    FROM OrderedHashes
                    GROUP BY [Hash]
                    HAVING (COUNT([Hash]) > 1));

            -- Update primary/parent dups
            UPDATE II 
            SET II.[Duplicate]=0, II.[DedupStatus]={(int)FileDedupStatus.ExportableItemIsPrimaryDuplicate}
            FROM [dbo].[InventoryItems] II 
                JOIN @PrimaryDups p ON II.[FamilyPid] = p.[FamilyPid];

            -- Update child dups
            UPDATE II 
            SET II.[Duplicate]=1, II.[DedupStatus]={(int)FileDedupStatus.ExportableItemIsDuplicate}
            FROM [dbo].[InventoryItems] II
                JOIN [dbo].[DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
            WHERE II.[FamilyPid] IN
                (
                    SELECT d.[FamilyPid] 
                    FROM [InventoryItems] d 
                        JOIN @PrimaryDups p ON d.[Hash] = p.[Hash] AND d.[FamilyPid] <> p.[FamilyPid]
                )
              AND DS.[ProcSessId] = @ProcessingSession;
            ";
        #endregion

        #region AllDup Sql
        /// <summary>
        /// Non-priority pass. The primary is the smallest FamilyPid per hash, and items already
        /// primary or not-a-duplicate still count toward the hash, so a new item can become a child
        /// of an earlier primary. Existing primaries are left alone by the status filters on both
        /// updates.
        /// </summary>
        private static readonly string DeduplicationSql = $@"
            DECLARE @ProcessingSession int = --ProcessingSession--;

            -- Get primary/parent dups
            DECLARE @PrimaryDups AS TABLE([FamilyPid] INT ,[Hash] VARCHAR(50))
            INSERT INTO @PrimaryDups
            SELECT MIN(II.[FamilyPid]), II.[Hash]
            FROM [dbo].[InventoryItems] II
               JOIN [dbo].[DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
            WHERE II.[DedupStatus] IN ({(int)FileDedupStatus.ExportableItemPendingDedupe}, {(int)FileDedupStatus.ExportableItemIsPrimaryDuplicate}, {(int)FileDedupStatus.ExportableItemNotADuplicate})
                AND II.[Hash] <> ''
                AND DS.[ProcSessId] IN (0, @ProcessingSession)
            GROUP BY II.[Hash] HAVING Count(II.[Hash])>1;

            -- Update primary/parent dups
            UPDATE II 
            SET II.[Duplicate]=0, II.[DedupStatus]={(int)FileDedupStatus.ExportableItemIsPrimaryDuplicate}
            FROM [dbo].[InventoryItems] II 
               JOIN @PrimaryDups p ON II.FamilyPid = p.FamilyPid
            WHERE II.[DedupStatus] IN ({(int)FileDedupStatus.ExportableItemPendingDedupe}, {(int)FileDedupStatus.ExportableItemNotADuplicate});

            -- Update child dups
            UPDATE II 
            SET II.[Duplicate]=1, II.[DedupStatus]={(int)FileDedupStatus.ExportableItemIsDuplicate}
            FROM [dbo].[InventoryItems] II
               JOIN [dbo].[DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
            WHERE II.[DedupStatus] IN ({(int)FileDedupStatus.ExportableItemPendingDedupe}, {(int)FileDedupStatus.ExportableItemNotADuplicate})
              AND II.[FamilyPid] IN
                (
                    SELECT d.[FamilyPid] 
                    FROM [dbo].[InventoryItems] d 
                        JOIN @PrimaryDups p 
                        ON d.[Hash] = p.[Hash] AND d.[FamilyPid] <> p.[FamilyPid]
                )
              AND DS.[ProcSessId] IN (0, @ProcessingSession)
            ";
        #endregion

        #region EDLCompatibility PriorityClause
        /// <summary>Constants used to inject the optional custodian condition for EDLoader compatibility dedupe sql</summary>
        private static readonly string EDLConvCustodianClauseFormat = " AND II.[CustodianId] = TD.[CustodianID] ";
        private static readonly string EDLConvCustodianClausePlaceholder = "--EDLConvCustodianClause--";
        private static readonly string EDLConvHashFieldPlaceholder = "--EDLConvHashField--";


        /// <summary>
        /// Matches only top-level InventoryItems (Id equals FamilyPid) against top-level tblDoc
        /// rows converted from the legacy loader. Both placeholders must be replaced before
        /// execution, or the bracketed column name and the comment marker remain in the text. Only
        /// items still pending become children, so this must run before the general pass assigns
        /// statuses.
        /// </summary>
        private static readonly string EDLCompUpdateDupsSql = $@"
            -- in this case, what's already in IXVARO become the parent dupes (updated after filtering exclusions while populating IXVARO),
            -- so anything matching in InventoryItems is automatically a child dupe
            DECLARE @ProcessingSession int = --ProcessingSession--;
            
            WITH IxvaroDups ([FamilyPid], [IxvaroId]) AS (
              SELECT II.[FamilyPid], MIN(TD.[ID]) -- IXVARO parent dupe is the smallest doc ID
              FROM [dbo].[InventoryItems] II
              JOIN [dbo].[DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
              JOIN [dbo].[tblDoc] TD ON II.[{EDLConvHashFieldPlaceholder}] = TD.[{EDLConvHashFieldPlaceholder}]
              {EDLConvCustodianClausePlaceholder}
              WHERE TD.[ConvFromEDLoader] = 1
                AND TD.[DupStatus] IS NOT NULL -- only consider docs when dedupe was enabled in IXVARO
                AND TD.[AttachLvl] = 0 -- only consider parent IXVARO docs
                AND II.[DedupStatus] IN ({(int)FileDedupStatus.ExportableItemPendingDedupe}, {(int)FileDedupStatus.ExportableItemIsPrimaryDuplicate}, {(int)FileDedupStatus.ExportableItemNotADuplicate})
                AND II.[{EDLConvHashFieldPlaceholder}] <> ''
                AND II.[Id] = II.[FamilyPid]
                AND DS.[ProcSessId] IN (0, @ProcessingSession)
              GROUP BY II.[FamilyPid]
            )
            UPDATE ii  
               SET [Duplicate] = 1, [DedupStatus] = {(int)FileDedupStatus.ExportableItemIsDuplicate}, [IxvaroParentDupId] = ld.[IxvaroId]
              FROM [dbo].[InventoryItems] ii 
              JOIN IxvaroDups ld on ii.[FamilyPid] = ld.[FamilyPid]
             WHERE ii.[DedupStatus] = {(int)FileDedupStatus.ExportableItemPendingDedupe}; 
         ";
        #endregion

        private static readonly string GetDedupeSessionItemsSql = @"SELECT [FamilyPid]
              FROM [dbo].[DedupeSession]
              WHERE [ProcSessId] = @ProcSessId";

        private static readonly string NewProcSessPlaceholder = "--NewProcessingSession--";
        private static readonly string ProcSessPlaceholder = "--ProcessingSession--";

        #region ResetAllDuplicates Sql
        /// <summary>
        /// Repeats in batches while any item has a status above pending, so it ends once every item
        /// is back to pending.
        /// </summary>
        private static readonly string ResetAllDuplicatesSql = $@"UPDATE TOP(20000) [dbo].[InventoryItems] 
               SET [Duplicate]=0, [DedupStatus]={(int)FileDedupStatus.ExportableItemPendingDedupe} 
               WHERE [DedupStatus]>0";
        #endregion

        #region ResetExportState Sql
        /// <summary>
        /// Clears both export flags only where the captured prior state differs from the new
        /// Duplicate value. It needs CaptureCurrentStateSql to have run in the same pass first,
        /// which RunDeduplication enforces.
        /// </summary>
        private static readonly string ResetExportStateSql = @"
DECLARE @ProcessingSession int = --ProcessingSession--;

UPDATE EI
SET EI.[IsExported]=0, EI.[IsApiExported]=0
FROM [ExportItems] EI
    JOIN [InventoryItems] II ON EI.[InventoryItemID] = II.[Id]
    JOIN [DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
WHERE DS.[ProcSessId] IN (0, @ProcessingSession)
  AND DS.PriorDedupeState <> II.[Duplicate]
";
        #endregion
        #region ResetItemDuplicatesSql
        /// <summary>
        /// Resets every family that shares the given family's hash, including the family itself. An
        /// empty hash matches nothing, so nothing changes.
        /// </summary>
        private static readonly string ResetItemDuplicatesSql = $@"
UPDATE INV
SET [Duplicate]=0, [DedupStatus]={(int)FileDedupStatus.ExportableItemPendingDedupe} 
FROM [dbo].[InventoryItems] INV
WHERE [FamilyPid] IN
    (SELECT [FamilyPid]
    FROM [dbo].[InventoryItems] II
    WHERE II.[Hash] IN (
        SELECT FII.[Hash]
        FROM [dbo].[InventoryItems] FII
        WHERE FII.[Id] = @FamilyPid
          AND FII.[Hash] <> ''
    )
)
";
        #endregion

        #region ResetNewItemsSql
        /// <summary>
        /// Before a prioritised incremental run, puts every family sharing a hash with a pending
        /// item back to pending, because a new item from a higher-priority custodian may displace
        /// an existing primary. It then claims unowned sessions for the current session so the
        /// priority child update reaches them.
        /// </summary>
        private static readonly string ResetNewItemsDuplicatesSql = $@"
            DECLARE @ProcessingSession int = --ProcessingSession--;
            DECLARE @FamilyClearing AS TABLE ([FamilyPid] INT);
            WITH Hashes([Hash]) AS
            (
                SELECT DISTINCT II.[Hash]
                FROM [dbo].[InventoryItems] II
                WHERE II.[DedupStatus] = {(int)FileDedupStatus.ExportableItemPendingDedupe} 
                  AND II.[Hash] <> ''
            )
            INSERT INTO @FamilyClearing
            SELECT II.[Id] 
            FROM [dbo].[InventoryItems] II
              JOIN Hashes H ON H.[Hash] = II.[Hash]
              JOIN [dbo].[DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
            WHERE DS.[ProcSessId] IN (0, @ProcessingSession);

            UPDATE II
            SET II.[Duplicate]=0, II.[DedupStatus]={(int)FileDedupStatus.ExportableItemPendingDedupe}
            FROM [dbo].[InventoryItems] II
               JOIN @FamilyClearing FC ON FC.[FamilyPid] = II.[FamilyPid]
            WHERE II.[DedupStatus] > {(int)FileDedupStatus.ExportableItemPendingDedupe}; 

            -- Claim any items for our processing session that may be affected by prioritization
            UPDATE DS
            SET DS.[ProcSessId] = @ProcessingSession
            FROM [dbo].[DedupeSession] DS
               JOIN @FamilyClearing FC ON FC.[FamilyPid] = DS.[FamilyPid]
            WHERE DS.[ProcSessId] = 0";
        #endregion

        #region UpdateNotDuplicateStatus Sql
        /// <summary>
        /// Anything still pending after the dedupe pass in this session had no matching hash and
        /// becomes not-a-duplicate. When the session id is 0 this covers the unowned rows.
        /// </summary>
        private static readonly string UpdateNotDuplicateStatusSql = $@"DECLARE @ProcessingSession int = --ProcessingSession--;
               UPDATE TOP(20000) II 
               SET II.[DedupStatus]={(int)FileDedupStatus.ExportableItemNotADuplicate} 
               FROM [dbo].[InventoryItems] II
                   JOIN [dbo].[DedupeSession] DS ON II.[FamilyPid] = DS.[FamilyPid]
               WHERE II.[DedupStatus]={(int)FileDedupStatus.ExportableItemPendingDedupe}
                 AND DS.[ProcSessId] = @ProcessingSession";
        #endregion

        #region UpdateProcessingSession
        /// <summary>
        /// Moves rows from one session to another in batches. If the old and new ids were equal,
        /// the loop would never end, which the caller guards against.
        /// </summary>
        private static readonly string UpdateProcessingSessionSql = @"DECLARE @ProcessingSession int = --ProcessingSession--;
               DECLARE @NewProcessingSession int = --NewProcessingSession--;
               UPDATE TOP(20000) [dbo].[DedupeSession]
               SET [ProcSessId] = @NewProcessingSession 
               WHERE [ProcSessId] = @ProcessingSession";
        #endregion
        #region Deduplication Eligibility

        /// <summary>
        /// Business rule returning true when an item should be de-duplicated.  Returns true when the item
        /// is at the root level, when it sits directly below a mail store or UFDR originator, or when its
        /// originator is an archive or forensic image unless the item is a descendant of email or a
        /// compound item.
        /// </summary>
        public static bool IsEligibleForDeduplication(string hash, FileCategory fileCat, FileCategory originatorCat,
            int level, bool isEmailDescendant, bool isCompoundChild)
        {
            // Ineligible when hash is not supplied/empty
            if (String.IsNullOrWhiteSpace(hash)) return false;
            // Ineligible when item is a mailbox
            if (fileCat.IsMailStore()) return false;
            // Ineligible when item is a forensic image
            if (fileCat.IsForensicImage()) return false;
            // Ineligible when item is a UFDR
            if (fileCat.IsUfdr()) return false;
            // Eligible when at the root level
            if (level == 0) return true;
            // Eligible when directly below a mail store or UFDR
            if (level == 1 && originatorCat.IsMailStore()) return true;
            if (level == 1 && originatorCat.IsUfdr()) return true;
            // Eligible below archives and forensic images when not a child of email or of a compound item
            return originatorCat.IsArchiveOrForensicImage() && !isEmailDescendant && !isCompoundChild;
        }

        #endregion
        #region Dedup Session Logic

        /// <summary>
        /// Returns nothing for ids of 0 or less, since 0 marks rows owned by no session.
        /// </summary>
        public IEnumerable<int> GetDedupeSessionItems(int procSessId)
        {
            if (procSessId <= 0) return Enumerable.Empty<int>();
            using (var command = new SqlCommand(GetDedupeSessionItemsSql))
            {
                command.Parameters.AddWithValue("@ProcSessId", procSessId);
                const int lazyLoadInventoryId = -1; // Indicates command reader will lazy load any item members
                return ExecuteDataReader(command, (IDataReader reader) => reader.GetInt32(0), lazyLoadInventoryId);
            }
        }
        #endregion

        public void RunDeduplication()
        {
            try
            {
                // Stop the process if deduplication is disabled.
                if (EdaCase.Properties.DeduplicationEnabled == false)
                {
                    Log.Info("Deduplication has been disabled and will not run for this case.");
                    return;
                }

                // Debug output to verify hashing/dedupe session
                Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                // Clear/reset existing data from a previous dedupe run
                if (IsFullDeduplication || ProcessingSessionId == 0)
                {
                    Log.Info("Clearing processing session data ...");
                    ExecuteBatchedQuery(ClearProcessingSessionSql);
                    // Reset for next step in processing if it is non-zero in value.
                    ProcessingSessionId = 0;
                }

                // Reset the dedupe errors, for full just remove them all, because the prioritization can change.
                var exTypes = new List<EdaExceptionType>() { EdaExceptionType.DedupError };
                // A full run deletes all dedupe errors. An incremental run deletes only those
                // recorded with this mode's name as config. Any removal marks the run as
                // reprocessing.
                var resetCount = IsFullDeduplication
                    ? EdaCase.ExceptionsModel.DeleteExceptions(exTypes)
                    : EdaCase.ExceptionsModel.DeleteExceptions(exTypes, DedupMode.ToString());
                if (resetCount > 0)
                {
                    IsReprocessing = true;
                }

                var dedupStateCaptured = false;
                // Capturing state and resetting exports go together: the reset relies on
                // PriorDedupeState written in this same run.
                if (EdaCase.Properties.IsTurboImportProcessingIntoIXVARO && IsReprocessing)
                {
                    CaptureCurrentDedupeState();
                    dedupStateCaptured = true;
                }

                // Determine whether to prioritize based on whether the case's custodians include user-provided priorities (and other conditions)
                bool prioritizeDups = EdaCase.IsDuplicatePrioritizationAvailable();

                // Now dedup
                ApplyDeduplication(prioritizeDups);

                if (dedupStateCaptured)
                {
                    ResetExportStateWhereDedupeDiffers();
                }
            }
            catch (Exception ex)
            {
                var exItem = new ExceptionItem
                {
                    Activity = Activities.Deduplicate,
                    Category = EdaExceptionCategory.Generic,
                    ExceptionType = EdaExceptionType.DedupError,
                    Message = ex?.Message ?? "",
                    Detail = ex?.ToLogMessage() ?? "",
                    Config = DedupMode.ToString(),
                    ProcSessId = ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exItem);
                // The failure is recorded as a case exception and then rethrown unchanged, so the
                // caller still sees it.
                throw;
            }
        }

        public void UnDuplicateItem(IXVARO.EdaData.Inventory.InventoryItem item)
        {
            // We should bail if the source file was messed. There will be  no siblings to reset 
            if (!item.IsExportable) return;
            
            Log.Info("Reset duplicates of the item.");
            using (var command = new SqlCommand(ResetItemDuplicatesSql))
            {
                // Retries are off because a timeout may come after part of the update has already
                // run.
                command.Parameters.AddWithValue("@FamilyPid", item.FamilyPid);
                // NOTE: Retrying on these commands causes an issue. When we do have a timeout problem, we are likely in the middle of the process.
                ExecuteNonQuery(command, isRetryable: false);
            }
        }

        #region Private Members
        public void UpdateDedupeProcessingSessionId(int oldProcSessId, int newProcSessId)
        {
            // Returns early when the ids are equal, because the batched update would otherwise
            // match the same rows forever.
            if (oldProcSessId == newProcSessId) return;
            // Claim a family of items as being processed
            var query = UpdateProcessingSessionSql
                .Replace(ProcSessPlaceholder, oldProcSessId.ToString())
                .Replace(NewProcSessPlaceholder, newProcSessId.ToString());
            ExecuteBatchedQuery(query);
        }

        private void ApplyDeduplication(bool prioritizeByCustodian)
        {
            LogConfiguration();
            if (prioritizeByCustodian)
            {
                Log.Info("Starting deduplication by custodian priority.");
                var orderedCustodians = EdaCase.CustodianModel.GetAllCustodiansInOrder();
                if (orderedCustodians.Count > 0)
                {
                    Log.Info($"Custodian priority (highest to lowest): {String.Join("; ", orderedCustodians.Select(x => x.Name))}");
                }
            }
            else
            {
                Log.Info("Starting deduplication.");
            }
            
            // Clear existing data and reset if partial reprocessing (prioritizating ensures that relationships could change based on addl custodian info)
            if (IsFullDeduplication)
            {
                Log.Info("Running full deduplication, resetting all duplicates in the case.");
                var query = ResetAllDuplicatesSql
                    .Replace(ProcSessPlaceholder, ProcessingSessionId.ToString());
                ExecuteBatchedQuery(query);
            }
            else if (prioritizeByCustodian)
            {
                Log.Info("Resetting duplicates of newly imported items.");
                ExecuteNonQuery(ResetNewItemsDuplicatesSql.Replace(ProcSessPlaceholder, ProcessingSessionId.ToString()), isRetryable: false);
            }
            
            // The legacy match runs before the general pass so its children are taken out of the
            // pending pool.
            if (EdaCase.Properties.EDLCompatibilityEnabled)
            {
                Log.Info("Deduplicating against tblDoc for ED Loader compatibility.");
                var query = EDLCompUpdateDupsSql.Replace(ProcSessPlaceholder, ProcessingSessionId.ToString());
                query = EdaCase.Properties.EDLCompatibilityIsCustodianLevel
                    ? query.Replace(EDLConvCustodianClausePlaceholder, EDLConvCustodianClauseFormat)
                    : query.Replace(EDLConvCustodianClausePlaceholder, String.Empty);
                query = EdaCase.Properties.EDLCompatibilityIsSHA1Hash
                    ? query.Replace(EDLConvHashFieldPlaceholder, "SHA1Hash")
                    : query.Replace(EDLConvHashFieldPlaceholder, "MD5Hash");
                ExecuteNonQuery(query, isRetryable: false);
            }

            Log.Info("Deduplicating documents.");
            string dedupeSql;
            if (prioritizeByCustodian)
            {
                dedupeSql = DeduplicationPrioritiesSql.Replace(ProcSessPlaceholder, ProcessingSessionId.ToString());
            }
            else
            {
                dedupeSql = DeduplicationSql.Replace(ProcSessPlaceholder, ProcessingSessionId.ToString());
            }
            ExecuteNonQuery(dedupeSql, isRetryable: false);

            // Ensure that items not duplicated are marked as such
            Log.Info("Updating DedupStatus for non duplicates.");
            var query4 = UpdateNotDuplicateStatusSql.Replace(ProcSessPlaceholder, ProcessingSessionId.ToString());
            ExecuteBatchedQuery(query4);

            // Clear the processing session if set
            var updateProcesssionSessions = !IsFullDeduplication && ProcessingSessionId > 0;
            if (updateProcesssionSessions)
            {
                Log.Info("Clearing processing session.");
                UpdateDedupeProcessingSessionId(ProcessingSessionId, 0);
            }

            // Last step is to synchronize the custodian, custodian source and environment duplicate counters
            Log.Info("Synchronizing source duplicate counters.");
            EdaCase.SourceModel.SynchronizeDuplicateCounters();

            // Update the inventory items time stamp last updated to reflect that the duplicate values may have changed.
            // Since we can have hundreds of thousands or millions of updated rows, we need to update this HACK time stamp.
            // Most relevant cross-case duplicate decisions will be against this field since they are controlled by EDL and
            // and receive the last updated time stamp as part of the API.
            // WORARDOUND: as of 6/7/2021 for the legacy xcase to work correctly, this _HAS_ to be the last TS updated
            // if we ever change that in the input queries, this will need to also change.
            EdaCase.TimeStamps.SetTimeStamp(Repositories.TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);
            Log.Info("Deduplication completed.");
        }

        private void CaptureCurrentDedupeState()
        {
            Log.Info("Capturing current deduplication state.");
            var query = CaptureCurrentStateSql.Replace(ProcSessPlaceholder, ProcessingSessionId.ToString());
            ExecuteNonQuery(query, isRetryable: false);
        }

        #region Helper Methods
        /// <summary>
        /// Starts at 1 so the loop body runs at least once, and stops when a batch changes no rows.
        /// Each query passed in must shrink its own WHERE set, or the loop never ends.
        /// </summary>
        private void ExecuteBatchedQuery(string sqlQuery)
        {
            // Iterative batches until no update rows
            for (int rowCount = 1; rowCount > 0;)
            {
                rowCount = ExecuteNonQuery(sqlQuery, isRetryable: false);
            }
        }

        private void LogConfiguration()
        {
            Log.Info($"Deduplication Enabled: {EdaCase.Properties.DeduplicationEnabled}");
            Log.Info($"Custodian Prioritization Enabled: {EdaCase.IsDuplicatePrioritizationAvailable()}");
            Log.Info($"Deduplication Method : {EdaCase.Properties.DeduplicationMethod}");
            Log.Info($"Deduplication Mode: {DedupMode}");
        }

        private void PrepareCommands()
        {
            // Returns 0 when no item carries the hash.
            _dupParentId = new SqlCommand()
            {
                CommandText = @"DECLARE @DupId int
         SET @DupId = 
         (
            SELECT MIN([Id]) 
            FROM [dbo].[InventoryItems] 
            WHERE [Hash] =@Hash
         );
         IF @DupId IS NOT NULL
            SELECT @DupId;
         ELSE
            SELECT 0;"
            };
            _dupParentId.Parameters.Add(new SqlParameter("@Hash", SqlDbType.VarChar, 50));
            _hasDups = new SqlCommand()
            {
                CommandText = @"IF EXISTS(SELECT * FROM [dbo].[InventoryItems] WHERE [Hash] =@Hash)
               SELECT 'true'
            ELSE
               SELECT 'false'"
            };
            _hasDups.Parameters.Add(new SqlParameter("@Hash", SqlDbType.VarChar, 50));
        }

        private void ResetExportStateWhereDedupeDiffers()
        {
            Log.Info("Updating export status for affected Turbo Import documents");
            var query = ResetExportStateSql.Replace(ProcSessPlaceholder, ProcessingSessionId.ToString());
            ExecuteNonQuery(query, isRetryable: false);
        }
        #endregion
        #endregion
    }
}
