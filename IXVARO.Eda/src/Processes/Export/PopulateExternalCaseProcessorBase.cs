using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Processes.Export.IxvaroDirect;
using IXVARO.Eda.Repositories;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Queues;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Processes.Export
{
	using Export = IXVARO.EdaData.Exports.Export;

	public abstract partial class PopulateExternalCaseProcessorBase : AgentProcessorBase
	{
		/// <summary>
		/// Separate from the updater held by the derived class; this one is only used by the base
		/// DocumentsUpdated, which a derived class may override to do nothing.
		/// </summary>
		private ExportSetUpdater _exportSetUpdater;

		#region Public properties

		/// <summary>
		/// Zero means no export is bound to this agent, and Execute then picks the first pending
		/// unlocked export and stores its id here.
		/// </summary>
		public int ExportId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the export was cancelled. This
		/// is different than if the process was cancelled. A process could be
		/// cancelled because something else happened, like a manual job cancel,
		/// that wasn't intended to cancel the export. This property is specific
		/// to when the export was intentionally cancelled.
		/// </summary>
		public bool ExportWasCancelled { get; private set; }

		#endregion

		#region Protected properties

		/// <summary>
		/// Built fresh on every Execute call, so repositories are scoped to the case the agent is
		/// currently running against.
		/// </summary>
		protected IEdaCaseRepositoryFactory EdaCaseRepositoryFactory { get; set; }

		/// <summary>
		/// Gets or sets the SessionInfo for the local variables
		/// </summary>
		protected SessionCounters SessionInfo { get; set; }

		#endregion

		#region Public methods

		/// <summary>
		/// Executes the process for the <see cref="PopulateExternalCaseProcessorBase"/> type.
		/// </summary>
		public override void Execute()
		{
			Log.Info("Processing external population queue.");

			// Both are recreated per run so counts and export set updates from an earlier run
			// never carry into this one.
			this._exportSetUpdater = new ExportSetUpdater(this.EdaCase);
			this.SessionInfo = new SessionCounters();

			this.EdaCaseRepositoryFactory = this.CreateAndInitializeCaseRepositoryFactory(this.EdaCase);

			int receiverReadSize = this.EdaCase.Properties.ExporterFamilyBatchSize;
			bool markExportFailed = false;

			IProcessQueueModel processQueueModel = this.EdaCase.ProcessQueueModel;
			IList<ProcessQueueItem> batch = null;

			try
			{
				// The assignment inside the condition both stores the picked export id and tests
				// it, so a zero result leaves ExportId at zero and exits with the no work message.
				if (this.ExportId == 0)
				{
					//
					// If this agent instance isn't associated with a specific export, determine the next export to work on.
					//
					const bool excludeLockedExports = true;

					if ((this.ExportId = processQueueModel.GetFirstPendingExternalPopulationExportId(this.ExportProcess, excludeLockedExports)) == 0)
					{
						Log.Info(NoWorkMessage);
						return;
					}
				}

				Export export = this.EdaCase.ExportModel.GetExport(this.ExportId);

				if (export == null)
				{
					Log.Error($"Export not found (Id: {this.ExportId}). The process will now exit.");

					return;
				}

				// Only a check that unlocked work exists and a source for the session id; the item
				// itself is not processed here, batches are fetched later by export id.
				ProcessQueueItem queueItem = this.EdaCase.ProcessQueueModel.GetUnlockedQueueItem(this.ExportProcess);

				if (queueItem == null)
				{
					Log.Info(NoWorkMessage);
					return;
				}

				// The session id is taken from the first queue item only when sessions are enabled
				// and none was assigned, so a caller supplied session id is kept.
				if ((this.ProcessingSessionId == 0) && (this.EdaCase.Properties.ProcessingSessionsEnabled))
				{
					//
					// Set the processing session ID only once the first time a queue item is used.
					//
					this.ProcessingSessionId = queueItem.ProcSessId;
				}

				Log.Info("Processing Session Id: {0}", this.ProcessingSessionId);

				ExportLocation location = this.GetLocation(export);
				ExportLoadFileDocumentReader reader = this.GetExportSetReader(export, location);
				const bool isFamilyOperation = false;
				const bool includeInnerFamilies = false;
				// Reader setup must happen before BeginPopulation and the batch loop, because each
				// batch later calls InitializeReaderForFamilies on this reader.
				reader.InitializeReader(false, isFamilyOperation, includeInnerFamilies);

				this.BeginPopulation(export);

				Log.Info("Begin populating");

				batch = this.GetNextProcessQueueBatch(processQueueModel, this.ExportId, receiverReadSize);

				// An empty batch ends the loop normally and EndPopulation runs; the cancellation,
				// failure and memory checks only run while batches keep coming.
				while (batch.Any())
				{
					// Check to see if the export was cancelled by some operation.
					ExportState exportState = this.EdaCase.ExportModel.GetExportState(this.ExportId);

					// Failed is checked before cancellation so a failed export also sets
					// markExportFailed, which makes the finally block clear every remaining queue
					// entry for this export.
					if (exportState == ExportState.Failed)
					{
						// This will set the job to cancelled.
						Log.Error("Exiting processing - the export state has been set to [Failed]");
						this.ExportWasCancelled = true;
						markExportFailed = true;

						// Unlock the items we have locked, the job is going to be cancelled but just in case some other code path is picked up before that.
						processQueueModel.DequeueAll(batch);
						break;
					}

					if (this.IsCancelled() || this.EdaCase.ExportModel.IsExportCancelled(this.ExportId))
					{
						this.ExportWasCancelled = true;
						break;
					}

					// The state is only written when it differs, which avoids a database update on
					// every batch after the first.
					if (exportState != ExportState.Exporting)
					{
						this.EdaCase.ExportModel.UpdateState(export.ID, ExportState.Exporting);
					}

					// Gather all the ids from the batch
					var ids = batch.Select(x => x.InventoryId).ToList();

					// Initialize the receiver for these ids
					List<int> successfullyAddedFamilyBaseIds = reader.InitializeReaderForFamilies(ids);

					// Entries with no matching family ids are still dequeued, otherwise the same
					// batch would be fetched again on the next loop.
					if (!successfullyAddedFamilyBaseIds.Any())
					{
						// All the ids must have been missing from the Corpus table so we need to get another batch
						processQueueModel.DequeueAll(batch);
						batch = this.GetNextProcessQueueBatch(processQueueModel, this.ExportId, receiverReadSize);
						continue;
					}

					// There are some family ID's that can be identified so we should send them to the receiver
					// and then remove them from the batch
					this.FamilyBatchAcquired(export, successfullyAddedFamilyBaseIds);

					IEnumerable<ExportLoadFileDocument> receivedFile;

					// The reader hands back documents in chunks of ExporterBatchSize until it
					// returns an empty sequence; each chunk is written, then marked as processed.
					while (((receivedFile = reader.GetBatch()).Any()))
					{
						ProcessDocumentBatch(export, receivedFile);
						DocumentsUpdated(export, receivedFile);
					}

					// Counts queue entries, that is families, not documents, so with a batch of 50
					// families ItemCount grows by 50 however many documents they held.
					this.SessionInfo.ItemCount += batch.Count;

					// Runs before dequeuing, so session counters are saved while the queue entries
					// are still locked to this agent.
					this.FamilyBatchComplete(this.ExportId, successfullyAddedFamilyBaseIds);
					processQueueModel.DequeueAll(batch);

					// Check memory usage and run a GC if it is above a certain amount.
					var privateMemorySize = 0L;
					using (var process = System.Diagnostics.Process.GetCurrentProcess())
					{
						privateMemorySize = process.PrivateMemorySize64;
					}

					// A full collection is forced only above the limit, because a collection on
					// every batch would slow the loop.
					if (privateMemorySize > this.EdaCase.Properties.MaxAgentMemoryRetention)
					{
						VELMELIA.GenUtils.Util.GCHelper.PerformFullGC();
					}

					// Memory usage could still be above threshold after a full garbage collection, so check again after doing a gc.
					using (var process = System.Diagnostics.Process.GetCurrentProcess())
					{
						privateMemorySize = process.PrivateMemorySize64;
					}

					// If memory is still above the limit after collection, the agent stops;
					// remaining queue entries stay queued for other agents and the export is not
					// marked failed.
					if (privateMemorySize > this.EdaCase.Properties.MaxAgentMemoryRetention)
					{
						Log.Warning("Memory usage of [{0}] has exceeded the allowable limit of {1}. Stopping this agent to allow other agents to continue.", privateMemorySize, this.EdaCase.Properties.MaxAgentMemoryRetention);
						break;
					}

					batch = this.GetNextProcessQueueBatch(processQueueModel, this.ExportId, receiverReadSize);
				}

				// Not reached on an exception, so derived cleanup in EndPopulation does not run on
				// failure.
				this.EndPopulation(export);
			}
			catch (Exception ex)
			{
				Log.Error($"Error populating external case: {ex.ToLogMessage()}");
				this.EdaCase.ExportModel.ExportFailed(this.ExportId, ex);
				// The batch may still be null if the failure came before the first fetch; it is
				// passed to DequeueAll either way.
				markExportFailed = true;

				// Dequeue on error to remove any data for failures.
				processQueueModel.DequeueAll(batch);
			}
			finally
			{
				if (markExportFailed)
				{
					Log.Info("Removing any remaining unlocked entries from queue");
					// Removes all queue entries for this export and process, not only this agent's
					// batch, so no other agent keeps working on an export that has failed.
					processQueueModel.DequeueAll(this.ExportProcess, this.ExportId);
					Log.Info((this.IsCancelled() || this.ExportWasCancelled) ? "Agent processing aborted" : "Agent processing failed");
				}
				else if (this.IsCancelled() || this.ExportWasCancelled)
				{
					Log.Info("Agent processing canceled");
				}
				else
				{
					Log.Info("Agent processing completed");
				}
			}
		}

		#endregion

		protected virtual void BeginPopulation(Export export)
		{
		}

		/// <summary>
		/// Creates and initializes the case repository factory.
		/// </summary>
		/// <param name="parentCase"><see cref="IEdaCase"/>The parent case.</param>
		/// <returns>Returns a <see cref="IEdaCaseRepositoryFactory"/> for the parent case.</returns>
		protected IEdaCaseRepositoryFactory CreateAndInitializeCaseRepositoryFactory(IEdaCase parentCase)
		{
			// Create the repository factory used to create repos for the agent
			var repositoryFactory = new EdaCaseRepositoryFactory(new CaseRepositoryFactory());

			// Initialize the repository factory for this case
			repositoryFactory.InitializeCase(parentCase);

			return repositoryFactory;
		}

		protected virtual void DocumentsUpdated(Export export, IEnumerable<ExportLoadFileDocument> exportedDocs)
		{
			// Update the export set that we've completed these docs
			this._exportSetUpdater.DocumentsProcessed(export.ID, exportedDocs.Select(x => x.EdaId).ToList());
		}

		protected virtual void EndPopulation(Export export)
		{
		}

		protected virtual void FamilyBatchAcquired(Export export, IList<int> idList)
		{
		}

		protected virtual void FamilyBatchComplete(int exportId, IList<int> idList)
		{
		}

		protected virtual void ProcessDocumentBatch(Export export, IEnumerable<ExportLoadFileDocument> batch)
		{
		}

		/// <summary>
		/// Wraps any validation failure, including an exception thrown by the condition itself, in
		/// ExportPrerequisiteException so callers see one exception type.
		/// </summary>
		private static void Assert(Func<bool> condition, string message)
		{
			try
			{
				if (!condition())
				{
					throw new ExportPrerequisiteException("Export failed: " + message);
				}
			}
			catch (Exception ex)
			{
				throw new ExportPrerequisiteException("Export failed. Validation threw " + ex.GetType().Name, ex);
			}
		}

		private ExportLoadFileDocumentReader GetExportSetReader(Export export, ExportLocation location)
		{
			return new ExportLoadFileDocumentReader(this.EdaCase, export, new[] { location.Id },
				ExportSelectGenerator.ReaderModes.IxvaroDirectExport) { BatchSize = this.EdaCase.Properties.ExporterBatchSize };
		}

		private ExportLocation GetLocation(Export export)
		{
			var locations = this.EdaCase.ExportModel.GetPendingLocations(export.ID);

			// Exactly one pending location is required; zero or several locations throw before any
			// document is read.
			Assert(() => locations.Count == 1, "External case export must only have one location");

			return locations.Single();
		}

		#region Queue process methods

		private IList<ProcessQueueItem> GetNextProcessQueueBatch(IProcessQueueModel processQueue, int exportId, int batchSize)
		{
			return processQueue.GetBatch(batchSize, this.AgentUid, this.ExportProcess, this.ProcessingSessionId, exportId).ToList();
		}
		#endregion

		/// <summary>
		/// Consolidate the counters into one
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("Count:{ItemCount}, Size{Size}, Errors:{ErrorCount}")]
		public sealed class SessionCounters
		{
			public int ErrorCount { get; set; }

			public int ItemCount { get; set; }

			public int RecordsWritten { get; set; }

			public long Size { get; set; }

			public void ResetCounters()
			{
				this.ErrorCount = this.ItemCount = this.RecordsWritten = 0;
				this.Size = 0;
			}
		}
	}
}
