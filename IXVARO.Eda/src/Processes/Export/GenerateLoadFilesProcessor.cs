/*
 * Generates load files for one export. It first checks that the export exists, has at least one
 * target flag and is not in the Failed state, then marks it in progress. It builds one or more
 * writers for each pending location and streams document batches through every writer of each
 * document's location, recording progress after each batch. It then closes the writers, marks the
 * locations and the export complete. On any exception it records the export failure, tries to
 * close any writers already opened and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes.Export.LoadFiles;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Export
{
    using Export = IXVARO.EdaData.Exports.Export;

    public class GenerateLoadFilesProcessor : AgentProcessorBase
    {
        /// <summary>
        /// Must be set before Execute, since every model call and log line in it is keyed by this
        /// id.
        /// </summary>
        public int ExportId { get; set; }

        public override void Execute()
        {
            Log.Info($"Load file generation starting for export id: {ExportId}");
            UpdateProcess();
            // Declared outside the try so the catch can close whatever writers were opened; it is
            // still null if the failure happens before SetupLoadFiles, which CloseLoadFiles
            // tolerates.
            ILookup<int, LoadFile> loadFiles = null;
            try
            {
                var export = EdaCase.ExportModel.GetExport(ExportId);
                if (export == null)
                {
                    Log.Warning("No matching export found. Process will now exit.");
                    return;
                }

                var exportConfig = export.GetExportConfig();
                // No target flags set means no writer would be created, so the export is left
                // untouched.
                if (exportConfig.ExportTargets == ExportTargets.None)
                {
                    Log.Warning("No load file targets found. Process will now exit.");
                    return;
                }

                // A Failed state is checked before it would be overwritten with
                // LoadFilesInProgress below.
                if (EdaCase.ExportModel.GetExportState(ExportId) == ExportState.Failed)
                {
                    Log.Error("Exiting processing - the export state has been set to [Failed]");
                    Log.Info("Agent processing aborted");
                    return;
                }

                EdaCase.ExportModel.UpdateState(ExportId, ExportState.LoadFilesInProgress);

                // Update export detail
                var exportDetail = new ExportDetail
                {
                    Operation = ExportOperations.GenerateLoadFiles,
                    Total = 0,
                    Processed = 0,
                    Message = ExportOperations.GenerateLoadFiles.GetDescription()
                };
                // Progress starts at zero of zero because the real total is only known once the
                // reader is initialized.
                EdaCase.ExportModel.UpdateDetail(export.ID, exportDetail);
                

                var exportLocations = EdaCase.ExportModel.GetPendingLocations(export.ID);
                Log.Info($"{exportLocations.Count()} Locations will have new load files generated");
                // Writers are set up before the reader so directories exist and headers are
                // written before any document row.
                loadFiles = SetupLoadFiles(export, exportLocations);

                var docCountPerLoc = new Dictionary<int, int>();
                var docReader = SetupExportSetReader(export, exportLocations);
                // ToList materializes each batch so Any, Count, First and Last do not re-enumerate
                // it; an empty batch ends the loop.
                var batch = docReader.GetBatch().ToList();

                while (batch.Any())
                {
                    Log.Info($"Exporting {batch.Count} documents [{batch.First().EdaId} - {batch.Last().EdaId}]");

                    foreach (var doc in batch)
                    {
                        // The exported flags start from file existence and may then be changed for
                        // emails before any writer sees the document.
                        doc.NativeFileExported = doc.NativeFileExists;
                        doc.TextFileExported = doc.TextFileExists;
                        doc.OverrideExportedValuesForEmails();

                        // A lookup yields an empty sequence for a missing key, so a document whose
                        // location has no writers is counted but not written.
                        foreach (var lFile in loadFiles[doc.ExportLocationId])
                            lFile.WriteDocument(doc);

                        // Counts per location, for example two documents from location 5 give {5:
                        // 2}.
                        if (!docCountPerLoc.ContainsKey(doc.ExportLocationId))
                            docCountPerLoc.Add(doc.ExportLocationId, 0);
                        docCountPerLoc[doc.ExportLocationId]++;
                    }

                    // Progress after each batch comes from the reader's own running counts, not
                    // from the local tally.
                    exportDetail = new ExportDetail
                    {
                        Operation = ExportOperations.GenerateLoadFiles,
                        Total = docReader.Total,
                        Processed = docReader.DocumentsRead,
                        Message = ExportOperations.GenerateLoadFiles.GetDescription()
                    };
                    EdaCase.ExportModel.UpdateDetail(export.ID, exportDetail);

                    batch = docReader.GetBatch().ToList();
                }

                Log.Info($"Finalizing load files.");
                // Writers are closed before counts are logged and locations are marked complete,
                // so completion is only recorded for finalized files.
                CloseLoadFiles(loadFiles);

                // Only locations that received at least one document are logged, and every writer
                // in a location reports the same count because each one gets every document.
                foreach (var countByLoc in docCountPerLoc)
                    foreach (var lFile in loadFiles[countByLoc.Key])
                        Log.Info($"Load file {lFile.TargetFileName} had {countByLoc.Value:N0} documents written.");

                Log.Info($"Updating load file states to complete.");
                // Every pending location is marked complete, including those that had no
                // documents.
                foreach (var exportLocation in exportLocations)
                    EdaCase.ExportModel.SetLocationIsComplete(exportLocation.Id, true);

                EdaCase.ExportModel.UpdateState(ExportId, ExportState.LoadFilesComplete);
                Log.Info($"Load file generation complete.");
            }

            catch (Exception e)
            {
                Log.Error($"Error generating load files: {e.Message}");
                // The failure is recorded before closing, so an error while closing cannot prevent
                // the export from being marked failed.
                EdaCase.ExportModel.ExportFailed(ExportId, e);
                try
                {
                    // Nested try so a close error is only logged and the original exception is
                    // what gets rethrown.
                    CloseLoadFiles(loadFiles);
                }
                catch (Exception closeEx)
                {
                    Log.Error($"Error closing load files: {closeEx.Message}");
                }
                throw;
            }
        }

        /// <summary>
        /// Builds a reader restricted to the given location ids in load file mode, with the case's
        /// exporter batch size; InitializeReader has to run before GetBatch is called.
        /// </summary>
        private ExportLoadFileDocumentReader SetupExportSetReader(Export export, IEnumerable<ExportLocation> locations)
        {
            var reader = new ExportLoadFileDocumentReader(EdaCase,
                                                          export,
                                                          locations.Select(l => l.Id),
                                                          ExportSelectGenerator.ReaderModes.LoadFiles)
            {
                BatchSize = EdaCase.Properties.ExporterBatchSize
            };

            reader.InitializeReader();

            return reader;
        }

        /// <summary>
        /// Works in three passes: it creates the missing directories, then builds writers per
        /// location and deletes their existing target files, and finally writes the headers of all
        /// writers.
        /// </summary>
        private ILookup<int, LoadFile> SetupLoadFiles(Export export, IEnumerable<ExportLocation> exportLocations)
        {
            foreach (var exportLocation in exportLocations)
            {
                var directoryName = Path.GetDirectoryName(exportLocation.FileNameWithoutExtension);
                if(!Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);
            }

            // A list of pairs rather than a dictionary lets one location own several writers, for
            // example Dat with the Opt option plus Edrm gives three writers for the same location
            // id.
            var loadFiles = new List<KeyValuePair<int, LoadFile>>();

            //create load file objects by export location
            var exportConfig = export.GetExportConfig();

            foreach (var exportLocation in exportLocations)
            {
                var targetFile = "";
                var directoryName = Path.GetDirectoryName(exportLocation.FileNameWithoutExtension);

                if (exportConfig.ExportTargets.HasFlag(ExportTargets.Dat))
                {
                    // ChangeExtension appends the extension to the extensionless location path, so
                    // each target shares the location's base name.
                    targetFile = Path.ChangeExtension(exportLocation.FileNameWithoutExtension, Dat.FileExtension);
                    loadFiles.Add(new KeyValuePair<int, LoadFile>(exportLocation.Id, new Dat(EdaCase, export, targetFile)));

                    //Generate Opticon file
                    if (exportConfig.DatGenerateOpt && exportConfig.IncludeNativeFiles)
                    {
                        // The Opt writer is only added when the option is on and native files are
                        // included.
                        targetFile = Path.ChangeExtension(exportLocation.FileNameWithoutExtension, Opt.FileExtension);
                        loadFiles.Add(new KeyValuePair<int, LoadFile>(exportLocation.Id,new Opt(EdaCase, export, targetFile)));
                    }

                    //Create Hyperlinker/importer scripts
                    if (exportConfig.IncludeNativeFiles)
                        File.WriteAllBytes(Path.Combine(directoryName, "Create_Hyperlinks_v10.cpt"), Resources.Create_Hyperlinks_v10);

                    // Each script is copied from embedded resources into the location folder,
                    // overwriting any earlier copy, and only when the matching file kind is
                    // included.
                    if (exportConfig.IncludeTextFiles)
                        File.WriteAllBytes(Path.Combine(directoryName, "ImportText_v10.cpt"), Resources.Importtext_v10);
                }

                if (exportConfig.ExportTargets.HasFlag(ExportTargets.Edrm))
                {
                    targetFile = Path.ChangeExtension(exportLocation.FileNameWithoutExtension, Edrm.FileExtension);
                    loadFiles.Add(new KeyValuePair<int, LoadFile>(exportLocation.Id,  new Edrm(EdaCase, export, targetFile)));
                }

                // The loop covers writers from earlier locations too, so it removes stale target
                // files before Setup recreates them.
                foreach (var lFile in loadFiles)
                {
                    if (File.Exists(lFile.Value.TargetFileName))
                        File.Delete(lFile.Value.TargetFileName);
                }
                
            }
            
            // Headers are written only after every deletion has run, so no freshly set up file is
            // removed.
            foreach (var lFile in loadFiles)
            {
                // setup headers
                lFile.Value.Setup();
            }

            // Groups the writers by location id, which is how Execute finds the writers for each
            // document.
            return loadFiles.ToLookup(k => k.Key, v => v.Value);

        }

        /// <summary>
        /// Accepts null for failures before setup, and skips writers that are already closed, so a
        /// failure after the normal close does not close them twice.
        /// </summary>
        private void CloseLoadFiles(ILookup<int, LoadFile> loadFiles)
        {
            if (loadFiles == null)
            {
                return;
            }

            // Reads the keys once into an array before iterating over each group.
            foreach (var locationId in loadFiles.Select(t => t.Key).ToArray())
            {
                foreach (var lFile in loadFiles[locationId])
                {
                    if(lFile is not null)
                    {
                        if (!lFile!.IsClosed)
                        {
                            lFile.Close();
                        }
                    }
                }
            }
        }
    }
}
