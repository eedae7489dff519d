using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes.Export.IxvaroDirect;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Queues;
using VELMELIA.GenUtils.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVARO.Eda.Repositories;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.EdaRepository.CaseRepos.Metadata;

namespace IXVARO.Eda.Processes.Export
{
	using Export = IXVARO.EdaData.Exports.Export;
	using Processes = IXVARO.EdaData.Processes;

	public class PopulateIxvaroProcessor : PopulateExternalCaseProcessorBase
	{
		private ExportSetUpdater _exportSetUpdater;
		private IIxvaroDocumentWriter _ixvaroDocumentWriter;
		//Keeps track of metadata that is used to be backwards compatible with ED Loader
		private EDLCompatibilityRepository edlCompatibilityRepo;

		#region Public properties

		/// <summary>
		/// Gets or sets the IxvaroDocumentWriterFactory.
		/// </summary>
		public IIxvaroDocumentWriterFactory IxvaroDocumentWriterFactory { get; set; }

		/// <summary>
		/// Gets the current Ixvaro EdSession for this process instance.
		/// </summary>
		public EdSession IxvaroSession { get; private set; }

		/// <summary>
		/// Gets the IIxvaroCaseSessionManager for this process.
		/// </summary>
		public IIxvaroCaseSessionManager IxvaroSessionManager { get; private set; }

		#endregion

		/// <summary>
		///     The <see cref="ExportOperations"/> for which this process
		///     is responsible. This property is used to
		///     record information about the export job statistics to the
		///     CaseExport table.
		/// </summary>
		protected override ExportOperations ExportOperation => ExportOperations.PopulateIxvaroCase;

		/// <summary>
		///     The <see cref="Processes"/> for which this process
		///     is responsible. This property is used to
		///     record information about the export job statistics to the
		///     CaseExport table.
		/// </summary>
		protected override Processes ExportProcess => Processes.PopulateCaseMap;

		protected override void BeginPopulation(Export export)
		{
			// The detail total is only reset when the stored operation differs, so a second agent
			// joining the same export keeps the processed count already recorded.
			if (export.GetExportDetail().Operation != this.ExportOperation)
			{
				bool includeFiles = false;
				bool includeFolders = false;
				bool includeSpecDocs = false;
				bool recordType = true;
				bool includeFamilies = false;
				var total = this.EdaCase.ExportItemsModel.GetCountOfItemsInExport(export.ID, includeFiles, includeFolders, includeSpecDocs, recordType, includeFamilies);

				var detail = new ExportDetail { Operation = this.ExportOperation, Total = total, Processed = 0, Message = this.ExportOperation.GetDescription() };
				this.EdaCase.ExportModel.UpdateDetail(export.ID, detail);
			}

			// Hides the base updater; ProcessDocumentBatch reports processed documents through
			// this one because DocumentsUpdated is overridden to do nothing.
			this._exportSetUpdater = new ExportSetUpdater(this.EdaCase);

			ExportConfig exportConfig = export.GetExportConfig();
			string exportDir = exportConfig.ExportDirectory;
			string ixvaroPath = exportConfig.IxvaroCaseIni;

			Log.Info("IXVARO Multi-Agent case population starting for export: " + export.ID);
			Log.Info($"Export Directory:  [{exportDir}]");
			Log.Info("ExportDuplicateHandling is set to: " + this.EdaCase.Properties.ExportDuplicateHandling);

			// Both paths are checked before the IXVARO case is opened, so a missing case file or
			// directory fails the export through the base catch block.
			Assert(() => File.Exists(ixvaroPath), $"IXVARO Case project.ini does not exist at {ixvaroPath}");
			Assert(() => Directory.Exists(exportDir), $"Export directory does not exist at {exportDir}");

			if (!this.EdaCase.Properties.EDLCompatibilityEnabled)
			{
				Log.Debug($"Not an ED Loader converted case.");
			}
			else if (!this.EdaCase.Properties.EDLCompatibilityLoggingEnabled)
			{
				Log.Debug("EDL Compatibility Logging is disabled for this case.");
			}

			//
			// Configure the IIxvaroCase.
			//
			var config = this.IxvaroDocumentWriterFactory.CreateIxvaroDocumentWriterConfig(this.EdaCase, this.AgentUid, export);
			IIxvaroCase ixvaroCase = IxvaroCaseInitializer.OpenIxvaroCase(config.IxvaroCasePath, config.IxvaroFtmDb);

			//
			// Create the IxvaroDocumentWriter to be used for this export.
			//
			this._ixvaroDocumentWriter = this.IxvaroDocumentWriterFactory.CreateDocumentWriter(ixvaroCase, config);
			this.IxvaroSessionManager = this._ixvaroDocumentWriter.SessionManager;
			this.IxvaroSession = this._ixvaroDocumentWriter.IxvaroSession;

			Log.Info($"This export will use Ixvaro Session: [{this.IxvaroSession.Title}], Id: [{this.IxvaroSession.Id}]");
		  
			//Set up reference to ED Loader compatibiltity repo
			edlCompatibilityRepo = new EDLCompatibilityRepository(this.EdaCase.Connector);
		}

		protected override void DocumentsUpdated(Export export, IEnumerable<ExportLoadFileDocument> exportedDocs)
		{
			// Do nothing. This will happen in the ProcessDocumentBatch method.
		}

		protected override void FamilyBatchAcquired(Export export, IList<int> idList)
		{
			// Check of there are any deleted docs before going any furthur
			IDictionary<int, int> deletedDocMap = this.EdaCase.InventoryItemModel.GetDeletedDocMap(idList.ToList());
			// Must run before the reader batches for these families are written, so the writer can
			// map ids and account for deleted documents.
			this._ixvaroDocumentWriter.UpdateEdaIdLookup(idList, this.EdaCase.Properties.Uuid, deletedDocMap);
		}

		protected override void FamilyBatchComplete(int exportId, IList<int> ids)
		{
			// Null when BeginPopulation never set up a session; then the counters are neither
			// saved nor reset.
			if (this.IxvaroSession == null)
			{
				return;
			}

			this.IxvaroSession.RecordsWritten = SessionInfo.RecordsWritten;
			this.IxvaroSession.ItemCount = SessionInfo.ItemCount;
			this.IxvaroSession.Size = SessionInfo.Size;
			this.IxvaroSession.Errors = SessionInfo.ErrorCount;

			Log.Info($"Batch complete - records written: { this.IxvaroSession.RecordsWritten}");
			this.IxvaroSession = this.IxvaroSessionManager.UpdateSession(this.IxvaroSession);

			var detail = new ExportDetail { Operation = this.ExportOperation, Total = this.IxvaroSession.ItemTotal, Processed = this.IxvaroSession.ItemCount, Message = this.ExportOperation.GetDescription() };
			this.EdaCase.ExportModel.UpdateDetail(exportId, detail);

			// Counters are reset after every save, so each batch reports only its own totals and
			// the session manager keeps the running total.
			SessionInfo.ResetCounters();
		}

		protected override void ProcessDocumentBatch(Export export, IEnumerable<ExportLoadFileDocument> batch)
		{
			foreach (var doc in batch)
			{
				Log.Debug($"Populating EdaId: {doc.EdaId}, FamilyPid: {doc.FamilyPid}, FullPath: {doc.FullPath}");

				// Update the process queue entry to indicate we're working on this file.
				UpdateProcess(false, false, doc.FileName, doc.Size, 1);

				int docId;
				try
				{
					EnsureIxvaroExtendedFieldsExist(this._ixvaroDocumentWriter, doc);
					docId = this._ixvaroDocumentWriter.WriteDocument(doc, export.ID, this.EdaCase.Properties.ExportDuplicateHandling);

					//CASEBUS-11140 Update EDLCompatibilityValues table of DocId
					UpdateEDLCompatibilityValues(doc, docId);
				}
				catch (Exception ex)
				{
					string errMsg = $"Error while writing document to external system. EdaId: {doc.EdaId}, Full Path: {doc.FullPath}, Reason: {ex.Message}";
					this.EdaCase.ExportModel.LogExportError(export.ID, doc.EdaId, ExportErrorCategory.ExportOperation, errMsg, ex.ToString());
					Log.Error($"{ExportErrorCategory.ExportOperation.GetDescription()}. inventoryId: {doc.EdaId}. {errMsg}.{Environment.NewLine}{ex}{Environment.NewLine}");
					doc.ErrorMessage = string.IsNullOrWhiteSpace(doc.ErrorMessage)
									 ? errMsg : errMsg + Environment.NewLine + doc.ErrorMessage;
					// A document that fails to write is written again as an error document; if
					// that also fails, it is counted as an error and skipped, but still marked
					// processed so it is not picked up again.
					try
					{
						this._ixvaroDocumentWriter.WriteErrorDocument(doc, export.ID, this.EdaCase.Properties.ExportDuplicateHandling);
					}
					catch (Exception)
					{
						Log.Error($"Failure to write error document to external system. EdaId: { doc.EdaId}, Full Path: {doc.FullPath}, Reason: {ex.Message}");
						SessionInfo.ErrorCount++;

						// Update the ExportSetUpdater just in case.
						this._exportSetUpdater.DocumentProcessed(export.ID, doc.EdaId);
						continue;
					}
				}

				this._exportSetUpdater.DocumentProcessed(export.ID, doc.EdaId);

				// Change the doc id to negative to indicate that this is a duplicate, and we need to update the original with the dup data.
				if (doc.ReExportDupData)
				{
					doc.ReExportDupData = false;
					doc.DupData = new DupeRecord
					{
						HasDuplicate = doc.HasDuplicate,
						DupParentId = doc.DupId,
						DupParentName = doc.DupParentName,
						DupParentPath = doc.DupParentPath,
						DupCustodianNames = doc.DupCustNames,
						DupCustodianPaths = doc.DupCustPaths,
						ReExportDupData = doc.ReExportDupData
					}.ToString();

					this._exportSetUpdater.UpdateDupData(export.ID, doc.EdaId, doc.DupData);
				}
				else //only update the counters in the Ixvaro Session table if this is an original document
				{
					// Only originals add to RecordsWritten and Size; a document written as an
					// error document also adds one to ErrorCount here because its ErrorMessage is
					// set.
					this.SessionInfo.RecordsWritten++;

					if (!string.IsNullOrWhiteSpace(doc.ErrorMessage))
					{
						this.SessionInfo.ErrorCount++;
					}

					this.SessionInfo.Size += doc.ExportNativeFileSize;
				}
			}
		}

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

		/// <summary>
		/// Ensures that all available IXVARO extended fields are accessible by the given <see cref="ExportLoadFileDocument"/>.
		/// If they are not, or if they do not exist, they are created.
		/// </summary>
		/// <param name="ixvaroDocumentWriter">The <see cref="IIxvaroDocumentWriter"/>.</param>
		/// <param name="doc">The <see cref="ExportLoadFileDocument"/>.</param>
		private void EnsureIxvaroExtendedFieldsExist(IIxvaroDocumentWriter ixvaroDocumentWriter, ExportLoadFileDocument doc)
		{

			// A failure here is logged as a warning only, so the document write goes ahead even
			// when extended fields could not be created.
			try
			{
				// Add any IXVARO extended fields that haven't been seen yet.
				if (doc.CustomProps.Count > 0)
				{
					var metaNames = doc.CustomProps.Select(x => x.FieldName).ToList();
					ixvaroDocumentWriter.FieldManager.EnsureExtendedFieldsExist(metaNames, "Custom Metadata");
				}
			}
			catch (Exception ex)
			{
				Log.Warning("In PopulateIxvaroProcess, failed to ensure IXVARO extended fields exist: " + ex.ToLogMessage());
			}


		}

		/// <summary>
		/// CASEBUS-11140 Additions for update EDL Compatibility values
		/// </summary>
		/// <param name="doc"><see cref="ExportLoadFileDocument"/></param>
		/// <param name="docId"><see cref="int"/></param>
		/// <returns>True if successful.</returns>
		private bool UpdateEDLCompatibilityValues(ExportLoadFileDocument doc, int docId)
		{
			try
			{
				// Returns false without writing when either compatibility setting is off, and only
				// emails are recorded.
				if (!this.EdaCase.Properties.EDLCompatibilityEnabled || !EdaCase.Properties.EDLCompatibilityLoggingEnabled)
				{
					return false;
				}

				//Only update for emails.
				if (!doc.IsEmail)
				{
					return false;
				}

				//Log initial debug message
				Log.Debug($"Updating [EDLCompatibilityValues] for InventoryId: {doc.EdaId}, DocId: {docId}, FullPath: {doc.FullPath}");

				//
				//Update the EDLCompatibilityValues
				//
				var returnValue = edlCompatibilityRepo.AddTblDocFileMatchingValues(doc.EdaId, docId);
				//Error if unchanged because all other values should be valid if a record was found.
				if (0 == returnValue)
				{
					string message = $"No matching record was found in [EDLCompatibilityValues] for InventoryId: {doc.EdaId}";
					Log.Warning($"{ExportErrorCategory.CaseBackwardCompatibility.GetDescription()}. inventoryId: {doc.EdaId}. {message}.");

					return false;
				}

				//Should never get past this point since EdaUniqueId should always be unique but emftor able to 
				//catch edge cases if violated. Will update all records when they occur. Not sure it's worth making a detail message.
				if (returnValue != 1)
				{
					var message = $"{returnValue} records were found in [EDLCompatibilityValues] with InventoryId: {doc.EdaId}";
					Log.Warning($"{ExportErrorCategory.CaseBackwardCompatibility.GetDescription()}. inventoryId: {doc.EdaId}. {message}.");

					return true;
				}

				return true;
			}
			catch (Exception ex)
			{
				Log.Error($"{ExportErrorCategory.CaseBackwardCompatibility.GetDescription()}. InventoryId: {doc.EdaId}, DocId: {docId}, FullPath: {doc.FullPath}. Error: {ex.ToLogMessage()}");
				return false;
			}
		}


	}
}
