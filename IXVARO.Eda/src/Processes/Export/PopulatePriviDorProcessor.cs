/*
 * Pushes exported documents to an external importer that is loaded at runtime from a configured
 * assembly. BeginPopulation loads the factory and importer, subscribes to push results and starts
 * an import. FamilyBatchAcquired caches parent GUIDs for the current id list, ProcessDocumentBatch
 * maps and pushes each document, and EndPopulation ends the import. Results arrive through
 * PushCompleted, which turns the returned document numbers back into inventory ids and then logs
 * errors or marks the documents processed. BeginPopulation must run before any push, and a family
 * batch must be acquired before documents are mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;
using LANROZO.CommunicatorContract;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Processes.Export
{
    using Export = IXVARO.EdaData.Exports.Export;

    public class PopulatePriviDorProcessor : PopulateExternalCaseProcessorBase
    {
        /// <summary>
        /// The factory and importer are assigned when BeginPopulation loads the communicator and
        /// stay in use until EndPopulation.
        /// </summary>
        private IC9RCommunicatorFactory _lanrozoImportFactory;
        private IC9RCommunicator _lanrozoImporter;
        /// <summary>
        /// Maps document id to parent GUID for the current family batch and is replaced on each
        /// FamilyBatchAcquired.
        /// </summary>
        private IDictionary<int, Guid> _idParGuidMap;
        /// <summary>
        /// Kept so PushCompleted, an event handler with no export argument, can look up the export.
        /// </summary>
        private int _exportId;

        protected override ExportOperations ExportOperation => ExportOperations.PopulatePriviDorCase;
        protected override IXVARO.EdaData.Processes ExportProcess => IXVARO.EdaData.Processes.ExportToPriviDor;

        protected override void BeginPopulation(Export export)
        {
            _exportId = export.ID;
            LoadLANROZODocWriter();
            // The parse result is ignored, so an unparsable Uuid does not stop the import from
            // starting.
            Guid.TryParse(EdaCase.Properties.Uuid, out Guid uuid);

            // Works only because the loader call above has just assigned the importer.
            _lanrozoImporter.BeginImport(EdaCase.EdaEnvironment.SharedProperties.DalveVanDatabaseRaw, uuid);
        }

        protected override void EndPopulation(Export export)
        {
            _lanrozoImporter.EndImport();
        }

        /// <summary>
        /// Intentionally left as a no-op, because completion is handled per push in PushCompleted.
        /// </summary>
        protected override void DocumentsUpdated(Export export, IEnumerable<ExportLoadFileDocument> exportedDocs)
        {
            
        }

        private void PushCompleted(IPushResult pushResult)
        {
            // With no document numbers to map, there is nothing to log or update.
            if (pushResult.DocumentNumbers.IsNullOrEmpty())
            {
                return;
            }

            var export = EdaCase.ExportModel.GetExport(_exportId);
            // Returned numbers are padded to the numbering seed's length to match stored export
            // numbers, for example a six-character seed turns 42 into 000042.
            var maskPadLength = export.GetExportConfig().NumberingSeed.Length;

            var inventoryIds = new List<int>();

            //We can't pass back inventory ids as what the doc writer is sending is export numbers (which may not even be numeric)
            var exportPaddedNumbers = pushResult.DocumentNumbers.Select(x => x.ToString().PadLeft(maskPadLength, '0')).ToList();
            inventoryIds = EdaCase.ExportItemsModel.GetInventoryIdsForExportNumbers(_exportId, exportPaddedNumbers).ToList();
            

            // On failure every mapped inventory id gets an error entry and none is marked
            // processed.
            if (!pushResult.IsSuccessful)
            {
                var msg = $"Error while writing {inventoryIds.Count} documents to external system";
                Log.Error(msg + Environment.NewLine + pushResult.ErrorResult.ToLogMessage());
                EdaCase.ExportModel.LogExportErrors(_exportId, inventoryIds, ExportErrorCategory.Process, msg, pushResult.ErrorResult.ToString());
                return;
            }

            // Only successful pushes mark their inventory ids processed in the export set.
            var exportSetUpdater = new ExportSetUpdater(EdaCase);
            exportSetUpdater.DocumentsProcessed(_exportId, inventoryIds);
        }

        protected override void FamilyBatchAcquired(Export export, IList<int> idList)
        {
            _idParGuidMap = GetExportParentGuids(idList);
        }

        /// <summary>
        /// Documents are pushed one at a time; a failing push is logged against that document's id
        /// and the loop moves on to the next one.
        /// </summary>
        protected override void ProcessDocumentBatch(Export export, IEnumerable<ExportLoadFileDocument> batch)
        {
            foreach (var document in batch)
            {
                var c9Doc = _lanrozoImportFactory.CreateEmptyDocument();
                PopulateDoc(document, c9Doc);

                Log.Debug($"Exporting to LANROZO - ID:[{c9Doc.DocGUID}] Pid:[{c9Doc.ParentDocID}] Folder:[{c9Doc.FolderPath}] File:[{c9Doc.DocOriginalFileName}]");

                // The parse result is ignored, so a Session value that does not parse does not
                // skip the push.
                Guid.TryParse(document.Session, out Guid ticketId);
                try
                {
                    _lanrozoImporter.PushDocument(ticketId, c9Doc);
                }

                catch (Exception ex)
                {
                    const string message = "Failed to export document to PriviDor Review";
                    Log.Error($"{message} - ID:{document.EdaId}, File:{document.FullPath} {Environment.NewLine}{ex.ToLogMessage()}");
                    EdaCase.ExportModel.LogExportErrors(_exportId, new List<int> {document.EdaId} , ExportErrorCategory.Process, message, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Loads the configured assembly, creates the factory by its full type name through
        /// reflection, takes an importer from it and subscribes to its results; any failure is
        /// rewrapped, with a separate message for an assembly of the wrong format.
        /// </summary>
        private void LoadLANROZODocWriter()
        {
            try
            {
                var lanrozoDocWriter = EdaCase.EdaEnvironment.SharedProperties.PriviDorCommunicatorInterfaceLibrary;
                if (string.IsNullOrEmpty(lanrozoDocWriter))
                    throw new Exception("The PriviDor Communicator Interfaces library location has not been defined");

                var assy = System.Reflection.Assembly.LoadFrom(lanrozoDocWriter);
                // If the type name is not found, GetType returns null and CreateInstance throws,
                // which lands in the general catch.
                var communicatorFactory = Activator.CreateInstance(assy.GetType("LANROZO.Importer.LANROZOCommunicatorFactory"));
                _lanrozoImportFactory = (IC9RCommunicatorFactory)communicatorFactory;

                _lanrozoImporter = _lanrozoImportFactory.GetImporter("Explore");
                // Subscribing here is what routes every push result into PushCompleted.
                _lanrozoImporter.PushCompleted += PushCompleted;
            }
            catch (BadImageFormatException e)
            {
                throw new Exception($"Unable to load Communicator_DocWriter.dll", e);
            }
            catch (Exception ex)
            {
                throw new Exception($"Unknown failure loading Communicator_DocWriter.dll", ex);
            }
        }

        private IDictionary<int, Guid> GetExportParentGuids(IEnumerable<int> familyIds)
        {
            return EdaCase.ExportItemsModel.GetExportParentGuids(familyIds);
        }

        /// <summary>
        /// Copies export metadata onto the empty importer document. Native and text fields are only
        /// filled when those files exist, and both use the same export subdirectory as their path.
        /// Numeric strings that do not parse become 0.
        /// </summary>
        private void PopulateDoc(ExportLoadFileDocument exportDoc, IC9RDocument lanrozoDoc)
        {
            lanrozoDoc.DocGUID = exportDoc.GUID;
            lanrozoDoc.DocumentNumber = exportDoc.ExportNumber;
            lanrozoDoc.ApplicationName = exportDoc.Application;
            lanrozoDoc.FileCategory = (int)exportDoc.FileCat;
            lanrozoDoc.FileType = exportDoc.FileType;
            lanrozoDoc.FileTypeDescription = exportDoc.FileDescription;
            lanrozoDoc.IsEmail = exportDoc.IsEmail;
            lanrozoDoc.ContainerPath = exportDoc.CompositeName;
            lanrozoDoc.CustodianName = exportDoc.Custodian;
            // Languages are split on semicolons, so "en;fr" becomes a list of two entries.
            lanrozoDoc.Languages = exportDoc.Languages.Split(';').ToList();
            lanrozoDoc.MD5Hash = exportDoc.Md5Hash;
            lanrozoDoc.Sha1Hash = exportDoc.Sha1Hash;
            lanrozoDoc.FolderPath = exportDoc.SourcePath;
            lanrozoDoc.SourceFile = exportDoc.SourceFile;
            lanrozoDoc.DocOriginalFileName = exportDoc.FileName;
            if (exportDoc.NativeFileExists)
            {
                lanrozoDoc.NativeFilePath = exportDoc.ExportSubDirectory;
                lanrozoDoc.NativeFileName = exportDoc.ExportNativeFileTitle; 
            }
            if (exportDoc.TextFileExists)
            {
                lanrozoDoc.TextFilePath = exportDoc.ExportSubDirectory;
                lanrozoDoc.TextFileName = exportDoc.ExportTextFileTitle;
                // A text source that does not parse is sent as 0.
                int.TryParse(exportDoc.TextSource, out int textSrc);
                lanrozoDoc.TextSource = textSrc;
                lanrozoDoc.TextFileSize = exportDoc.TextSize;
            }
            lanrozoDoc.Comments = exportDoc.Comments;
            lanrozoDoc.DocAuthor = exportDoc.Author;
            lanrozoDoc.DocCreated = exportDoc.Created;
            lanrozoDoc.DocExtension = exportDoc.FileExtension;
            lanrozoDoc.DocFileSize = exportDoc.ExportNativeFileSize;
            lanrozoDoc.DocLastAuthor = exportDoc.LastAuthor;
            lanrozoDoc.DocLastModified = exportDoc.LastMod;
            lanrozoDoc.DocLastPrinted = exportDoc.LastPrint;
            lanrozoDoc.DocSubject = exportDoc.Subject;
            lanrozoDoc.DocTitle = exportDoc.Title;
            lanrozoDoc.HasComments = exportDoc.HasComments;
            lanrozoDoc.HasHiddenRowsCols = exportDoc.HasHiddenRowsCols;
            lanrozoDoc.HasHiddenSheets = exportDoc.HasHiddenSheets;
            lanrozoDoc.HasSpeakerNotes = exportDoc.HasSpeakerNotes;
            lanrozoDoc.HasTrackedChanges = exportDoc.HasTrackedChanges;
            lanrozoDoc.Organization = exportDoc.Organization;
            int.TryParse(exportDoc.Revision, out int rev);
            lanrozoDoc.Revision = rev;
            lanrozoDoc.Encrypted = exportDoc.Encrypted;
            lanrozoDoc.Decrypted = exportDoc.Decrypted;
            lanrozoDoc.Password = exportDoc.Password;
            lanrozoDoc.EmailAppointmentEnd = exportDoc.AppointmentEnd;
            lanrozoDoc.EmailAppointmentStart = exportDoc.AppointmentStart;
            lanrozoDoc.EmailBCC = exportDoc.BCC;
            lanrozoDoc.EmailCC = exportDoc.CC;
            lanrozoDoc.EmailConversationIndex = exportDoc.ConversationIndex;
            lanrozoDoc.EmailDeliveryReceipt = exportDoc.DelivReceipt;
            lanrozoDoc.EmailEntryID = exportDoc.EntryId;
            lanrozoDoc.EmailFrom = exportDoc.From;
            lanrozoDoc.EmailHeaders = exportDoc.Headers;
            lanrozoDoc.EmailImportance = exportDoc.ImportanceValue;
            lanrozoDoc.EmailInReplyToID = exportDoc.InReplyToId;
            lanrozoDoc.EmailIntMsgID = exportDoc.IntMsgId;
            lanrozoDoc.EmailReadReceipt = exportDoc.ReadReceipt;
            lanrozoDoc.EmailReceived = exportDoc.Received;
            lanrozoDoc.EmailSensitivity = exportDoc.SensitivityValue;
            lanrozoDoc.EmailSent = exportDoc.Sent;
            lanrozoDoc.EmailSubject = exportDoc.EmailSubject;
            lanrozoDoc.EmailTo = exportDoc.To;

            // A document missing from the current family map gets no parent, and an empty GUID is
            // sent as null for both the parent and the family id.
            var parentGuid = _idParGuidMap.ContainsKey(exportDoc.EdaId) ? _idParGuidMap[exportDoc.EdaId] : Guid.Empty;
            
            lanrozoDoc.ParentDocID = parentGuid == Guid.Empty ? (Guid?)null : parentGuid;
            lanrozoDoc.FamilyDocID = exportDoc.FamilyParentDocumentGuid == Guid.Empty ? (Guid?)null : exportDoc.FamilyParentDocumentGuid;
        }
    }
}
