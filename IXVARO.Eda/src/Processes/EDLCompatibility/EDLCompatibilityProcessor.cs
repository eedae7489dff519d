/*
 * Runs an agent that claims batches of queued mail items (Outlook store items, msg, MIME, ICS and
 * store-based MIME) and loads each as a Redemption RDO message. It builds a hash string from each
 * message and writes MD5, SHA1 and deduplication hashes back to the inventory. Execute drives the
 * loop: it checks Outlook, logs on an RDO session, fetches batches and hands each inventory row to
 * LoadRDOMessage. LoadRDOMessage picks a loading path by file category and opens PST stores
 * through GetPstStore and FindPstStore, OST stores through Aspose PersonalStorage, or mbox stores
 * through a MIME store expander. The open store, current container id and loaded message live in
 * shared fields that are reused while items stay in one container and reset when it changes.
 * Execute must set rdoUtils, tempFileManager and the store timeout before any loader method runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Aspose.Email.Storage.Pst;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Dps.Extractors;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using IXVARO.FileIdentification;
using IxvaroMimeStoreExpander;
using MimeStoreExpanderFactory = IxvaroMimeStoreExpander.MimeStoreExpanderFactory;
using MimeStoreItem = IxvaroMimeStoreExpander.MimeStoreItem;
using MimeStoreItems = IxvaroMimeStoreExpander.MimeStoreItems;
using Redemption;

namespace IXVARO.Eda.Processes.EDLCompatibility
{
	public sealed class EDLCompatibilityProcessor : AgentProcessorBase
	{
		/// <summary>
		/// Starts empty so the catch in Execute can call Any() even when the failure happens before
		/// the first batch is fetched.
		/// </summary>
		private IEnumerable<ProcessQueueItem> queueItems = Enumerable.Empty<ProcessQueueItem>();
		/// <summary>
		/// Category filter passed to GetEDLCompatibilityItems when the inventory rows for a batch
		/// are loaded.
		/// </summary>
		private static readonly IReadOnlyList<int> FileCatsForEDLCompatibility = new List<int> { (int)FileCategory.OutlookItem, (int)FileCategory.MailFileMsg, (int)FileCategory.MailFileMime, (int)FileCategory.Ics, (int)FileCategory.StoreBasedMime };
		private IProcessQueueModel processQueue;
		private IExceptionsBatchModel exceptionBatch;
		private EDLCompatibilityRepository edlCompatRepo;
		private RDOPstStore rdoStore;
		private RDOSession rdoSession;
		private PersonalStorage asposeStore;
		private MailStoreData mailStoreData;
		private IMimeStoreExpander mboxExpander;
		private MimeStoreExpanderFactory mimeStoreExpanderFactory = new MimeStoreExpanderFactory();
		private MimeStoreItems mimeStoreItems;
		/// <summary>
		/// Container whose store is currently open. It starts at 0, so the first item with a
		/// nonzero ContainerId goes through the container switch check.
		/// </summary>
		private int currentContainerId;
		private const string MsgExt = ".msg";
		/// <summary>
		/// Entry id of the opened PST store, passed to GetMessageFromID so the first lookup is
		/// scoped to that store.
		/// </summary>
		private string currentStoreEntryId = string.Empty;
		/// <summary>
		/// Named Global mutex, so it is shared by every process on the machine that opens the same
		/// name. It serializes AddPSTStore calls between agents and is created unowned.
		/// </summary>
		private readonly Mutex AddPSTStoreMutex = new Mutex(false, "Global\\EDLCompatibility_AddPSTStore");
		private TemporaryFileManager tempFileManager;
		private RDOUtils rdoUtils;
		/// <summary>
		/// Message loaded for the current item. LoadRDOMessage sets it, and Execute releases it in
		/// the per-item finally.
		/// </summary>
		private RDOMail TempMessage;
		/// <summary>
		/// Filled by LoadMailProfileAccount and read only by log messages.
		/// </summary>
		private (string ProfileName, string UserName, string ProfileAddress) mailProfileAccount;
		/// <summary>
		/// Timeout in MS to wait for AddPSTStore to return a message store.
		/// </summary>
		private int addPSTStoreTimeoutMS;
		/// <summary>
		/// MajorVerison numbers
		/// Outlook 11 = 2003
		/// Outlook 12 = 2007
		/// Outlook 14 = 2010
		/// Outlook 15 = 2013
		/// Outlook 16 = 2016,2019,O365
		/// </summary>
		private int OutlookMajorVersion;

		/// <summary>
		/// Sets the Aspose.Email license once per process, before any PersonalStorage is opened for
		/// an OST store.
		/// </summary>
		static EDLCompatibilityProcessor()
		{
			using (var licenseStream = IXVARO.Dps.Util.GetAsposeLicenseStream())
			{
				var license = new Aspose.Email.License();
				license.SetLicense(licenseStream);
			}
		}

		public Activities Activity { get; set; }

		public override void Execute()
		{
			Log.Info("Processing EDL Compatibility queue.");

			// Both checks throw before any queue item is claimed, so a machine without a matching
			// Outlook leaves the queue untouched.
			if (!OutlookInspector.IsOutlookInstalled)
				throw new EDLCompatibilityException($"Outlook is not installed. EDL Compatibility cannot run without Outlook.");

			if (OutlookInspector.IsBitnessMismatch(ProcessType))
				throw new EDLCompatibilityException($"Bitness Mismatch Error: EDL Compatibility {ProcessType} process does not match installed {OutlookInspector.Bitness} Outlook.");

			Log.Info($"Outlook Version {OutlookInspector.Version} {OutlookInspector.Bitness}, File Path: {OutlookInspector.FilePath}");
			// The major version feeds RDOUtils and the PST store type choice in GetPstStore.
			Version.TryParse(OutlookInspector.Version, out Version version);
			OutlookMajorVersion = version.Major;
	
			// Only checks whether unlocked work exists. With none, it returns before Outlook is
			// closed or any session or temp manager is created.
			var unlockedQueueItem = this.EdaCase.ProcessQueueModel.GetUnlockedQueueItem(Activity.ToProcess());

			if (unlockedQueueItem == null)
			{
				Log.Info(NoWorkMessage);
				return;
			}

			// The session id is taken from the first unlocked item only when none is set and
			// sessions are enabled. GetBatch then uses it to claim that session's items.
			if (ProcessingSessionId == 0 && EdaCase.Properties.ProcessingSessionsEnabled)
				ProcessingSessionId = unlockedQueueItem.ProcSessId;

			Log.Info("Processing Session Id: {0}", ProcessingSessionId);

			var isProcessingCancelled = false;
			OutlookInspector.CloseOutlook();
			DtSearchUtil.ConfigureOptions(EdaCase);
			Log.Info($"DtSearch Version: {DtSearchUtil.GetDtSearchVersion()}");

			if (!EdaCase.Properties.EDLCompatibilityLoggingEnabled)
				Log.Debug($"EDL Compatibility Logging is disabled for this case.");

			this.processQueue = EdaCase.ProcessQueueModel;
			this.exceptionBatch = EdaCase.ExceptionsModel.GetExceptionsBatchModel(EdaExceptionType.ProcessError);
			// Seconds to milliseconds. For example, 60 s gives 60000 ms, and GetPstStore's add
			// window then opens at 51000 ms.
			this.addPSTStoreTimeoutMS = EdaCase.Properties.EDLCompatibilityAddStoreTimeoutSeconds * 1000;
			edlCompatRepo = new EDLCompatibilityRepository(EdaCase.Connector);
			// Temp file names are scoped by activity and agent uid, so agents on the same machine
			// keep separate temp sets.
			tempFileManager = new TemporaryFileManager($"{Activity}_{AgentUid}");
			rdoUtils = new RDOUtils(this.tempFileManager, EdaCase.Properties.EDLCompatibilityIsPreserveX400, EdaCase.Properties.EDLCompatibilityIsX400Legacy, EdaCase.Properties.EDLCompatibilityAttachmentHashes, OutlookMajorVersion);
			var newContainerClaimed = false;

			try
			{
				rdoSession = RedemptionLoader.new_RDOSession();
				try
				{
					// A logon failure is rewrapped with a profile hint; the outer catch logs it
					// and rethrows.
					rdoSession.Logon(string.Empty, string.Empty, false, true, 0, true);
				}
				catch (Exception ex)
				{
					throw new EDLCompatibilityException("Failed to logon to the Outlook mail profile. Please create a profile under the IXVARO service account.", ex);
				}

				LoadMailProfileAccount();
				var batchSize = EdaCase.Properties.EDLCompatibilityBatchSize;
				// Claims up to batchSize items for this agent. The useServerCfgClaim flag is what
				// LoadRDOMessage later receives as newContainerClaimed.
				queueItems = this.processQueue.GetBatch(batchSize, AgentUid, Activity.ToProcess(), ProcessingSessionId, out var useServerCfgClaim);

				while (queueItems.Any())
				{
					queueItems = queueItems.OrderBy(q => q.CfgId); // Queue Items are ordered by CfgID from the db then Filecat, so default suppression (Cfg 1) is first to ensure children will know if we suppress, ensuring they are ignored by other agents.

					// One query loads rows for the whole batch. Each queue item then matches its
					// own row and every child whose FamilyPid equals its InventoryId.
					var inventoryItems = this.EdaCase.InventoryItemModel.GetEDLCompatibilityItems(queueItems.Select(q => q.InventoryId), FileCatsForEDLCompatibility);

					foreach (var queueItem in queueItems)
					{
						// Only attempts strictly above the maximum are rejected. With a maximum of
						// 3, attempt 3 still runs and attempt 4 is dequeued as an exception.
						if (queueItem.Attempts > EdaCase.Properties.EDLCompatibilityAgentMaxAttempts)
						{
							TooManyAttempts(queueItem);
							queueItem.ProcessState = (short)ProcessState.Exception;
							processQueue.Dequeue(queueItem.Id);
							continue;
						}

						// The steps below, including Dequeue and the exception handling, run once
						// per matching row, all against the same queue item.
						foreach (var invItem in inventoryItems.Where(i => i.FamilyPid == queueItem.InventoryId || i.Id == queueItem.InventoryId))
						{
							Log.Debug($"Processing InvId: {invItem.Id}, EntryId: {invItem.EntryId}, FileCat: {invItem.FileCat}, ContainerId: {invItem.ContainerId}, CompositeName: {invItem.CompositeName}, ExtractedNativeFilePath: {invItem.ExtractedNativeFilePath}");

							// Progress is reported only for family parents, whose Id equals
							// FamilyPid.
							if (invItem.Id == invItem.FamilyPid) // containers
								UpdateProcess(false, false, invItem.CompositeName, invItem.Size, queueItem.Attempts);

							// A fresh Parameters per row means the finally releases only this
							// row's message reference.
							Parameters parameters = new Parameters();

							try
							{
								var invItemFileCategory = (FileCategory)invItem.FileCat;

								// Store state changes only when the container differs and the item
								// must come from a store (OutlookItem or no extracted file). Items
								// read from extracted files never touch store state.
								if (invItem.ContainerId != currentContainerId)
								{
									if (invItemFileCategory == FileCategory.OutlookItem || string.IsNullOrEmpty(invItem.ExtractedNativeFilePath))
									{
										currentContainerId = invItem.ContainerId;
										mailStoreData = this.EdaCase.MailStoreModel.GetMailStoreData(invItem.ContainerId);

										// For a PST, the whole RDO session is replaced, and
										// LogoffRdoSession also drops any Aspose or mbox store.
										// newContainerClaimed is assigned, not accumulated, so the
										// last PST container switch decides whether a preload job
										// is queued.
										if (mailStoreData?.FileType.IsPst() == true)
										{
											LogoffRdoSession(true);
											rdoSession = RedemptionLoader.new_RDOSession(); // LTC-1040
											rdoSession.Logon(string.Empty, string.Empty, false, true, 0, true);
											newContainerClaimed = invItemFileCategory == FileCategory.OutlookItem;
										}
										else
										{
											// An OST or mbox store of the previous container is
											// closed, so the new container's store is opened.
											asposeStore?.Dispose();
											asposeStore = null;
											mboxExpander = null;
											mimeStoreItems = null;
										}
									}
								}

								// Fills TempMessage for this row. The third argument is the
								// batch's useServerCfgClaim flag.
								LoadRDOMessage(invItem, parameters, useServerCfgClaim);
								// The Parameters object receives the loaded message, which
								// GetSecurityFlags and GenerateEDLCompatInfo then read.
								parameters.SetMessageRef(ref TempMessage);
								parameters.MessageSecurityType = GetSecurityFlags(parameters.GetMessageRef());
								var edlInfo = GenerateEDLCompatInfo(invItem, parameters);
								// The deduplication hash is computed only for family parents;
								// children store an empty string.
								var extractedHash = invItem.Id == invItem.FamilyPid ? DeduplicationHashProvider.GetHashValue(edlInfo.MD5Hash, edlInfo.SHA1Hash, EdaCase.Properties.DeduplicationMethod, invItem.CustodianId) : string.Empty;
								EdaCase.InventoryItemModel.UpdateHashValues(edlInfo.InventoryId, edlInfo.MD5Hash, edlInfo.SHA1Hash, extractedHash);
								// Success queues the item's old exceptions for batch deletion, and
								// the catch below reverses that with RemoveFromBatchDelete.
								this.exceptionBatch.AddForBatchDelete(queueItem.InventoryId);
								queueItem.ProcessState = (short)ProcessState.Completed;
								this.processQueue.Dequeue(queueItem.Id);
								// Runs after dequeue and swallows its own errors, so a logging
								// failure cannot turn a completed item into an exception.
								SaveEDLCompatibilityValues(invItem, edlInfo);
							}
							catch (Exception ex)
							{
								// Old ProcessError exceptions are deleted before the new one is
								// added, so only the latest error remains. The loop then continues
								// with the next row.
								var invItemWithPath = this.EdaCase.InventoryItemModel.GetInventoryItemWithFullPath(invItem.Id);
								Log.Error($"Error generating EDL compatibility info for InvId: {invItem.Id}, EntryId: {invItem.EntryId}, FullPath: {invItemWithPath.FullPath} {Environment.NewLine}{ex.ToLogMessage()}");
								this.exceptionBatch.RemoveFromBatchDelete(queueItem.InventoryId);
								EdaCase.ExceptionsModel.DeleteExceptions(EdaExceptionType.ProcessError, queueItem.InventoryId);
								EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, new List<ProcessQueueItem> { queueItem }, Activity, EdaExceptionCategory.AgentError, EdaExceptionType.ProcessError, ex, ProcessingSessionId);
								queueItem.ProcessState = (short)ProcessState.Exception;
								this.processQueue.Dequeue(queueItem.Id);
							}
							finally
							{
								// Runs on success and failure alike, so COM references do not
								// build up across a batch.
								ComHelper.ReleaseComObject(ref parameters.GetMessageRef());
								ComHelper.ReleaseComObject(ref TempMessage);
							}
						}
					}

					// The count is of queue items, not inventory rows.
					Log.Info($"Batch complete: {queueItems.Count():N0} documents.");
					// Temp .msg and .eml files from this batch are removed before the next batch
					// is claimed.
					tempFileManager.CleanUp();

					UpdateProcess(true, false);

					if (IsCancelled())
					{
						Log.Info("This agent is cancelled.");
						break;
					}
					else
					{
						// LTC-1104: Release all memory retained by RDO    
						using (Process currentProcess = Process.GetCurrentProcess())
						{
							var usedMemoryBytes = currentProcess.WorkingSet64;
							Log.Debug("Current memory usage: {0:N0} bytes.", usedMemoryBytes);
	
							// Checked after each batch. For example, a limit of 1,500,000,000 with
							// a working set of 1,600,000,000 bytes breaks the loop, and the
							// finally still runs normally.
							if (usedMemoryBytes > EdaCase.Properties.MaxAgentMemoryRetention)
							{
								Log.Warning($"Memory usage of {usedMemoryBytes:N0} bytes exceeded the allowable limit of {EdaCase.Properties.MaxAgentMemoryRetention:N0} bytes. Stopping this agent to allow other agents to continue.");
								break;
							}
						}
					}


					//queue up some more
					queueItems = this.processQueue.GetBatch(batchSize, AgentUid, Activity.ToProcess(), ProcessingSessionId, out useServerCfgClaim);
				}
			}
			catch (Exception ex)
			{
				// Keeps the completion message in the finally from being logged after a failure.
				isProcessingCancelled = true;
				Log.Error("EDL Compatibility failed. Error: " + ex.ToLogMessage());

				if (queueItems.Any())
				{
					// Items still marked Processing were not reached before the failure. They all
					// get the same exception and are dequeued together.
					var remainingInQueue = queueItems.Where(q => q.ProcessState == (short)ProcessState.Processing);

					if (remainingInQueue.Any()) //the whole batch wasn't done yet. assign the exception to the whole batch
					{
						Log.Error($"Logging exceptions for {remainingInQueue.Count()} items remaining in the batch.");
						EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, remainingInQueue, Activity, EdaExceptionCategory.AgentError, EdaExceptionType.ProcessError, ex, ProcessingSessionId);
						processQueue.DequeueAll(remainingInQueue);
					}
				}

				throw;
			}
			finally
			{
				// Cleanup runs on every exit: the session is released, the mutex is disposed, the
				// exception batch is completed and temp files are removed.
				LogoffRdoSession(true);

				AddPSTStoreMutex.Dispose();
				UpdateProcess(true, false, string.Empty);
				this.exceptionBatch.Complete();
				tempFileManager.Dispose();

				if (!isProcessingCancelled)
					Log.Info(IsCancelled() ? "EDL Compatibility was canceled." : "EDL Compatibility completed.");

				// Queues a preload job when the last PST container switch was made for an Outlook
				// item.
				if (newContainerClaimed)
					EdaCase.JobsModel.AddJob(Activities.EdaPreLoad, 0, Environment.MachineName, ProcessingSessionId);
			}
		}

		/// <summary>
		/// Writes only when case logging is enabled. Failures are logged as warnings and never
		/// rethrown.
		/// </summary>
		private void SaveEDLCompatibilityValues(InventoryItemEDLCompatInfo invItem, EDLCompatInfo edlCompatInfo)
		{
			if (EdaCase.Properties.EDLCompatibilityLoggingEnabled)
			{
				try
				{
					edlCompatRepo.AddEDLCompValues(edlCompatInfo, invItem);
				}
				catch (Exception ex)
				{
					Log.Warning($"Failed to save EDLCompatibilityValues: {ex.ToLogMessage()}");
				}
			}
		}

		#region ProcesProcessor Methods
		/// <summary>
		/// Drops mbox state, disposes any Aspose store and releases the PST store before logging
		/// off, so no store object outlives its session. With releaseSession false the session
		/// object is kept; every call in this class passes true.
		/// </summary>
		private void LogoffRdoSession(bool releaseSession)
        {
            if (mboxExpander != null)
            {
                mboxExpander = null;
                mimeStoreItems = null;
            }
            if (asposeStore != null)
            {
                asposeStore.Dispose();
                asposeStore = null;
            }
            ComHelper.ReleaseComObject(ref rdoStore);

            if (rdoSession == null)
                return;

            if (rdoSession.LoggedOn)
                rdoSession.Logoff();

            if (releaseSession)
                ComHelper.ReleaseComObject(ref rdoSession);
        }

        /// <summary>
        /// Resolves a path, may reclassify the category, then loads TempMessage by category.
        /// retryUsingOnlyMessageId limits recursion to one retry.
        /// </summary>
        private void LoadRDOMessage(InventoryItemEDLCompatInfo invItem, Parameters parameters, bool newContainerClaimed, bool retryUsingOnlyMessageId = false)
		{
			// The path comes from the extracted native file, or else from the root item's
			// directory entry. pathOnDiskExists only means the path is non-empty; the file itself
			// is not checked.
			var path = GetMailItemPath(invItem, out var pathOnDiskExists);
			var fc = (FileCategory)invItem.FileCat;

			if (pathOnDiskExists)
			{
				// Child Outlook items with a path are read as .msg files, and store-based MIME
				// with a path is read as a MIME file. Parent Outlook items keep their category.
				if (fc == FileCategory.OutlookItem && invItem.Id != invItem.FamilyPid)
				{
					fc = FileCategory.MailFileMsg;
				}

				if (fc == FileCategory.StoreBasedMime)
				{
					fc = FileCategory.MailFileMime;
				}
			}

			switch (fc)
			{
				case FileCategory.MailFileMsg:
					Log.Debug($"Processing msg file '{path}'");

					// GetMessage replaces signed or encrypted wrappers with their inner message.
					TempMessage = GetMessage(rdoSession, path);

					break;
				case FileCategory.Ics:
					Log.Debug($"Processing ICS file '{path}'");
					// The ICS file becomes a temp .msg, which is then reopened as the message.
					var tempMsgFile = ConvertIcsToMsg(rdoSession, path);
					TempMessage = rdoSession.GetMessageFromMsgFile(tempMsgFile, false);

					break;
				case FileCategory.MailFileMime:
					Log.Debug($"Processing MIME file '{path}'");
					TempMessage = rdoUtils.ConvertMimeToMsg(rdoSession, path);

					break;
				case FileCategory.OutlookItem:
					// For an OST, the Aspose store opens once per container. When no path exists,
					// the item is exported by entry id to a temp .msg that RDO then reads.
					if (mailStoreData.FileType.IsOst()) // ost
					{
						string ostPath = string.Empty;
						var tempPath = path;

						if (asposeStore == null)
						{
							ostPath = GetMailStorePath(mailStoreData, EdaCase.HomeDir);
							Log.Info($"Processing items from mail store '{ostPath}'");
							asposeStore = PersonalStorage.FromFile(ostPath, false);
							currentContainerId = invItem.ContainerId;
						}

						if (string.IsNullOrEmpty(tempPath))
						{
							// The entry id is turned into bytes and then Base64, the form passed
							// to SaveMessageToStream.
							var entryId = Convert.ToBase64String(MailExtractorBase.EntryIdToByteArray(invItem.EntryId));
							tempPath = this.tempFileManager.GetTempFileName(MsgExt);
							using (var msgStream = new FileStream(tempPath, FileMode.Create, FileAccess.ReadWrite))
							{
								asposeStore.SaveMessageToStream(entryId, msgStream);
							}
						}

						Log.Debug($"Processing ost item '{tempPath}'");

						TempMessage = rdoSession.GetMessageFromMsgFile(tempPath, false);
						break;
					}
					else if (rdoStore == null)
					{
						var pstPath = GetMailStorePath(mailStoreData, EdaCase.HomeDir);
						Log.Info($"Processing items from mail store '{pstPath}'");
						rdoStore = GetPstStore(pstPath, newContainerClaimed);
						currentStoreEntryId = rdoStore.EntryID;
						currentContainerId = invItem.ContainerId;

						// A changed store entry id is saved to the database and to the in-memory
						// copy, so later items in the container skip the update.
						if (mailStoreData.EntryId != currentStoreEntryId)
						{
							EdaCase.MailStoreModel.UpdateMailStoreEntryId(invItem.ContainerId, currentStoreEntryId);
							mailStoreData.EntryId = currentStoreEntryId;
						}
					}

					try
					{
						// The first attempt scopes the lookup to the current store; the retry
						// passes Type.Missing instead of the store id.
						TempMessage = retryUsingOnlyMessageId
							? rdoSession.GetMessageFromID(invItem.EntryId, Type.Missing, Type.Missing)
							: rdoSession.GetMessageFromID(invItem.EntryId, currentStoreEntryId, Type.Missing);
					}
					catch (Exception)
					{
						if (retryUsingOnlyMessageId) // already retried w/o storeentryid, just throw the exception
							throw;

						//LTC-508, The mailstore may be in a different profile than the default profile. Could be custodian PST. If this fails the second time we'll just process the error and log it.
						LoadRDOMessage(invItem, parameters, newContainerClaimed, true);
					}

					break;
				// Store-based MIME is handled here only when the store's category is Mbox; any
				// other store falls to the default and throws.
				case FileCategory.StoreBasedMime when mailStoreData.FileCategory == (int)FileCategory.Mbox: // only attachments could be in a mbox store.

					// The mbox file is parsed once per container, and its item list is cached for
					// later items.
					if (mboxExpander == null)
					{
						var mboxPath = GetMailStorePath(mailStoreData, EdaCase.HomeDir);
						Log.Info($"Processing items from mail store '{mboxPath}'");
						mboxExpander = mimeStoreExpanderFactory.GetMimeStoreExpander(IxvaroMimeStoreExpanderType.MboxExpander);
						mboxExpander.ParseFile(mboxPath);
						mimeStoreItems = mboxExpander.GetItems();
						currentContainerId = invItem.ContainerId;
					}

					// The message is found by a linear scan matching MessageIndex to the item's
					// EmbedOffset.
					var item = mimeStoreItems?.Cast<MimeStoreItem>().FirstOrDefault(p => p.MessageIndex == invItem.EmbedOffset);

					if (item == null)
						throw new EDLCompatibilityException("Error getting message from mbox");

					// The item is extracted to a temp .eml and converted in the same way as a MIME
					// file.
					var eml = this.tempFileManager.GetTempFileName(".eml");
					mboxExpander.ExtractItemToFile(item, eml);

					TempMessage = rdoUtils.ConvertMimeToMsg(rdoSession, eml);
					break;
				default:
					throw new EDLCompatibilityException($"Unsupported message type in EDLCompatibility. File Cat: {invItem.FileCat}, Mail Store File Type: {mailStoreData?.FileType}");
			}
		}

		/// <summary>
		/// Polls every 3000 ms until addPSTStoreTimeoutMS. With a 60000 ms timeout and no claim,
		/// passes at 0 to 48000 ms only search, and passes from 51000 ms also try to add. With a
		/// claim, every pass searches and then adds. Errors are logged and retried, and the method
		/// throws once time runs out.
		/// </summary>
		private RDOPstStore GetPstStore(string mailStorePath, bool newContainerClaimed)
		{
			int elapsedTimeMs = 0;
			RDOPstStore rdoStore = null;
			int unicodeStoreType = OutlookMajorVersion >= 11 ? (int)rdoStoreType.olStoreUnicode : (int)rdoStoreType.olStoreANSI;
			// The add window opens 9000 ms before the timeout.
			int mutexTimeoutMs = this.addPSTStoreTimeoutMS - 9000; // leave time for RDO to release, etc.

			while (elapsedTimeMs < this.addPSTStoreTimeoutMS)
			{
				try
				{
					// The store is searched before adding because one PST can already sit in
					// several profiles.
					if (newContainerClaimed || elapsedTimeMs >= mutexTimeoutMs)
					{
						//LTC-861 & LTC-808, We new a RDOSession for each new PST, 
						//but we've seen in the past where sometimes an existing PST store can be in multiple profiles. Outlook allows it, so we must query for its existence before adding it.

						rdoStore = FindPstStore(mailStorePath);

						if (rdoStore != null)
							return rdoStore;

						//Couldn't find it query for it, now try to add it.
						bool mutexAcquired = false;

						try
						{
							try
							{
								// Waits up to 3 s. An abandoned mutex counts as acquired, so a
								// crashed agent does not block the others.
								mutexAcquired = AddPSTStoreMutex.WaitOne(3000);
							}
							catch (AbandonedMutexException)
							{
								mutexAcquired = true;
								Log.Warning("AddPSTStore mutex was abandoned by another agent; now acquired by this agent.");
							}

							if (!mutexAcquired)
								throw new TimeoutException("Timed out waiting to acquire AddPSTStore mutex.");

							Log.Info($"Adding mail store '{mailStorePath}' to mail profile '{mailProfileAccount.ProfileName}'");

							// The wrapper releases the Stores collection object, while the
							// returned store stays alive for the caller.
							using (var rdoStores = new ComObjectWrapper<RDOStores>(rdoSession.Stores))
							{
								//After new rdoSession, always add the pstpath to be safe. LTC-374
								return rdoStores.Object.AddPSTStore(mailStorePath, unicodeStoreType);
							}
						}
						finally
						{
							if (mutexAcquired)
								AddPSTStoreMutex.ReleaseMutex();
						}
					}

					// Without a claim and before the add window, this agent only waits for another
					// agent to add the store.
					rdoStore = FindPstStore(mailStorePath);

					if (rdoStore != null)
					{
						Log.Info($"Found mail store '{mailStorePath}' in mail profile '{mailProfileAccount.ProfileName}'");
						return rdoStore;
					}

					Log.Info($"Waiting for mail store '{mailStorePath}' to be added to mail profile '{mailProfileAccount.ProfileName}'");
				}
				catch (Exception ex)
				{
					Log.Warning($"Error adding/finding mail store '{mailStorePath}' in mail profile. Will retry. {ex.ToLogMessage()}");
				}
				// The sleep also follows caught errors, so failed attempts are spaced 3 s apart.
				Thread.Sleep(3000);
				elapsedTimeMs += 3000;
			}

			throw new EDLCompatibilityException($"Failed to add or find PST store '{mailStorePath}' within the timeout of {EdaCase.Properties.EDLCompatibilityAddStoreTimeoutSeconds} seconds.");
		}

		/// <summary>
		/// Walks the 1-based Stores collection and releases each non-matching store in the finally.
		/// A match is returned with rdoStore nulled so the finally leaves it alive. Paths are
		/// compared ordinally and case-insensitively after the store's PstPath goes through
		/// RemoveLongPath.
		/// </summary>
		private RDOPstStore FindPstStore(string storePath)
		{
			RDOStore rdoStore = null;

			using (var stores = new ComObjectWrapper<RDOStores>(rdoSession.Stores))
			{
				for (int i = 1; i <= stores.Object.Count; i++)
				{
					try
					{
						rdoStore = stores.Object[i];

						if (rdoStore is RDOPstStore pstStore)
						{
							var rdoStorePath = pstStore.PstPath?.RemoveLongPath();

							if (string.Equals(storePath, rdoStorePath, StringComparison.OrdinalIgnoreCase))
							{
								rdoStore = null; //don't release com object
								return pstStore;
							}
						}
					}
					finally
					{
						if (rdoStore != null)
						{
							ComHelper.ReleaseComObject(ref rdoStore);
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Opens the file once to read its class. If it is signed or encrypted and valid for
		/// S/MIME, it reopens the file as an RDOEncryptedMessage and returns the decrypted inner
		/// message. On an exception, both objects are released and the error is rethrown.
		/// </summary>
		private RDOMail GetMessage(RDOSession rdoSession, string mailItemPath)
		{
			RDOMail message = null;
			RDOEncryptedMessage encMessage = null;

			try
			{
				message = rdoSession.GetMessageFromMsgFile(mailItemPath, false);

				if (GetSecurityFlags(message) != MessageSecurityTypes.None && rdoUtils.ValidForSmimeProcessing(message))
				{
					// we don't return the signed or encrypted file, instead, we return the inner message inside the encrypted message wrapper.
					ComHelper.ReleaseComObject(ref message);
					encMessage = (RDOEncryptedMessage)rdoSession.GetMessageFromMsgFile(mailItemPath, false);
					return encMessage.GetDecryptedMessage();
				}
				else
				{
					return message;
				}
			}
			catch
			{
				ComHelper.ReleaseComObject(ref message);
				ComHelper.ReleaseComObject(ref encMessage);
				throw;
			}
		}

		/// <summary>
		/// Classes are compared in upper case. Classes shorter than 9 characters return None early,
		/// and unknown classes also give None. For example, "IPM.Note.SMIME" gives SMIME_Encrypted
		/// and "IPM.Note" gives None.
		/// </summary>
		private MessageSecurityTypes GetSecurityFlags(RDOMail rdoMail)
		{
			var securityFlags = MessageSecurityTypes.None;
			var messageClass = rdoMail.MessageClass;

			if (messageClass.Length < 9)
				return securityFlags;

			switch (messageClass.ToUpper())
			{
				case "IPM.NOTE.SMIME.MULTIPARTSIGNED":
				case "IPM.NOTE.SMIME.SIGNED":
					securityFlags = MessageSecurityTypes.SMIME_Signed;
					break;
				case "IPM.NOTE.SMIME":
					securityFlags = MessageSecurityTypes.SMIME_Encrypted;
					break;
				case "IPM.NOTE.SECURE.SIGN":
					securityFlags = MessageSecurityTypes.MsOldSec_Signed;
					break;
				case "IPM.NOTE.SECURE":
					securityFlags = MessageSecurityTypes.MsOldSec_Encrypted;
					break;
			}
			return securityFlags;
		}

		private string GetMailItemPath(InventoryItemEDLCompatInfo invItem, out bool pathOnDiskExists)
		{
			// Without an extracted file, the path is looked up from the root item through
			// InventoryPid.
			var path = !string.IsNullOrEmpty(invItem.ExtractedNativeFilePath) ? invItem.ExtractedNativeFilePath : EdaCase.DirectoryEntryModel.GetFullFilePathForRootItem(invItem.InventoryPid);

			pathOnDiskExists = !string.IsNullOrEmpty(path);

			return path;
		}

		/// <summary>
		/// Creates an appointment in the profile's Deleted Items folder, imports the ICS into it
		/// and saves it to a temp .msg. The appointment is then deleted and the COM objects are
		/// released, and the temp path is returned.
		/// </summary>
		private string ConvertIcsToMsg(RDOSession rdoSession, string icsFilePath)
		{
			var deletedItems = rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems);
			var message = deletedItems.Items.Add(rdoItemType.olAppointmentItem);
			message.Import(icsFilePath, rdoSaveAsType.olICal);
			string tempMsgFile = this.tempFileManager.GetTempFileName(MsgExt);
			message.SaveAs(tempMsgFile, rdoSaveAsType.olMSG);
			message.Delete();
			ComHelper.ReleaseComObject(ref message);
			ComHelper.ReleaseComObject(ref deletedItems);
			return tempMsgFile;
		}

		private EDLCompatInfo GenerateEDLCompatInfo(InventoryItemEDLCompatInfo edlCompatInfo, Parameters parameters)
		{
			var repoObj = new EDLCompatInfo();
			repoObj.InventoryId = edlCompatInfo.Id;
			repoObj.CustodianId = edlCompatInfo.CustodianId;
			// MD5 and SHA1 are both computed over this one string, so equal strings give equal
			// hashes.
			repoObj.HashString = rdoUtils.GetHashString(parameters, rdoSession);

			Log.Trace($"Hash string for InvId: {edlCompatInfo.Id}, EntryId: {edlCompatInfo.EntryId}, CompositeName: {edlCompatInfo.CompositeName}{Environment.NewLine}{repoObj.HashString}");

			repoObj.MD5Hash = rdoUtils.GetMD5HashString(repoObj.HashString);
			repoObj.SHA1Hash = rdoUtils.GetSHA1HashString(repoObj.HashString);
			return repoObj;
		}

		public static string GetMailStorePath(MailStoreData item, string caseHomeDir)
		{
			// Cached stores live under the case home directory.
			if (item.IsCached)
			{
				return Path.Combine(caseHomeDir, item.CachePath);
			}
			else
			{
				// A rooted directory without a separator, such as "C:", gets one appended, giving
				// "C:\store.pst" instead of the drive-relative "C:store.pst".
				return Path.Combine(Path.IsPathRooted(item.Directory) && !item.Directory.Contains(Path.DirectorySeparatorChar) ?
					item.Directory + Path.DirectorySeparatorChar : item.Directory, item.FileName);
			}
		}

		private void TooManyAttempts(ProcessQueueItem queueItem)
		{
			var item = this.EdaCase.InventoryItemModel.GetInventoryItemWithFullPath(queueItem.InventoryId);
			Log.Error($"Max attempts exceeded for InvId: {item.Id}, FullPath: {item.FullPath}. Item will be removed from the processing queue.");

			// An exception is added only when no ProcessError exists yet, so an earlier real error
			// is kept.
			if (EdaCase.ExceptionsModel.GetExceptionItem(queueItem.InventoryId, EdaExceptionType.ProcessError) == null)
				EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, new List<ProcessQueueItem> { queueItem }, Activity, EdaExceptionCategory.AgentError, EdaExceptionType.ProcessError, new EDLCompatibilityException("Item has exceeded max attempts."), ProcessingSessionId);
		}

		private void LoadMailProfileAccount()
		{
			RDOAddressEntry rdoProfileUser = null;
			try
			{
				rdoProfileUser = rdoSession.CurrentUser;
				mailProfileAccount.ProfileName = rdoSession.ProfileName;
				mailProfileAccount.UserName = rdoProfileUser.Name;
				// Falls back to Address when SMTPAddress is null. Any failure is only logged,
				// leaving the tuple fields at their defaults, and the address entry is always
				// released.
				mailProfileAccount.ProfileAddress = rdoProfileUser.SMTPAddress ?? rdoProfileUser.Address;
				Log.Info($"Using mail profile name: {mailProfileAccount.ProfileName} , user name: {mailProfileAccount.UserName} , address: {mailProfileAccount.ProfileAddress}");
			}
			catch (Exception ex)
			{
				Log.Warning($"Failed to get default profile info. Error: {ex.ToLogMessage()}");
			}
			finally
			{
				ComHelper.ReleaseComObject(ref rdoProfileUser);
			}
		}
        #endregion ProcesProcessor Methods
    }
}
