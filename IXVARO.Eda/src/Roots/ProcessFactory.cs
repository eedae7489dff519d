/*
 * Turns an activity value supplied by the service into the process object that carries out that
 * activity for one case. The single static method is a flat switch: each recognized activity picks
 * exactly one concrete process class, and every one is built with the same two arguments, the case
 * and the process configuration, then returned as ProcessBase. No state, caching or reuse is kept,
 * so each call creates a new instance, and an activity with no matching case ends the call with
 * EdaProcessAbortException.
 */
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes;
using IXVARO.Eda.Processes.Analysis;
using IXVARO.Eda.Processes.FileExtraction;
using IXVARO.Eda.Processes.LanguageIdentification;
using IXVARO.Eda.Processes.Ocr;

namespace IXVARO.Eda.Roots
{
  /// <summary>
  /// Creates an engine that can process (i.e. do work on) the specified activity. The engine acts
  /// as a remote instance of the activity, with different implementations that provide rich
  /// behavior for the end user. For example, different implementations allow the EDA services
  /// to do the work of the activity while a rich Analyzer application may want to facilitate
  /// the activity's work on the local machine for more detailed and realtime feedback. For example,
  /// file extraction may cause the user to have issues that they can resolve rather than the
  /// service timing out.
  /// 
  /// Currently, this simply returns the default engine.
  /// </summary>
  public static class ProcessFactory
  {
    /// <summary>
    /// The edaCase and config go straight to the chosen constructor without inspection here, so any
    /// check on them, null included, is left to the process class. Callers see only the ProcessBase
    /// type, and anything specific to a concrete process must be reached through that base or by
    /// casting.
    /// </summary>
    public static ProcessBase CreateProcess(IXVARO.EdaData.Activities activity, IEdaCase edaCase, ProcessConfig config)
    {
      // Every case returns immediately, so nothing falls through between activities. Adding a new
      // activity means adding a case here as well as a process class; otherwise the activity lands
      // in the default branch.
      switch (activity)
      {
        case EdaData.Activities.EmailThreading:
          return new Processes.Analytics.EmailThreadingProcess(edaCase, config);
        case EdaData.Activities.NearDuplicateDetection:
          return new Processes.Analytics.NearDuplicateProcess(edaCase, config);
        case EdaData.Activities.PrepareWork:
          return new Processes.SessionProcessing.PrepareWorkProcess(edaCase, config);
        case EdaData.Activities.Inventory:
          return new Processes.Inventory.InventoryProcess(edaCase, config);
        case EdaData.Activities.Analysis:
          return new AnalyzerProcess(edaCase, config);
        // Analysis32 gets its own process class rather than a flag on the Analysis process.
        // FileExtraction32 and Export32 below follow the same pattern, so a change to one class of
        // such a pair does not carry over to the other.
        case EdaData.Activities.Analysis32:
          return new Processes.Analysis.AnalyzerProcess32(edaCase, config);
        case EdaData.Activities.Ocr:
          return new Processes.Ocr.OcrProcess(edaCase, config);
        case EdaData.Activities.OcrByContainer:
          return new Processes.Ocr.OcrByContainerProcess(edaCase, config);
        case EdaData.Activities.LanguageIdentification:
          return new Processes.LanguageIdentification.LanguageIdentificationProcess(edaCase, config);
        case EdaData.Activities.FileExtraction:
          return new Processes.FileExtraction.FileExtractionProcess(edaCase, config);
        case EdaData.Activities.FileExtraction32:
          return new Processes.FileExtraction.FileExtractionProcess32(edaCase, config);
        case EdaData.Activities.ResolveFilters:
          return new Processes.Filters.ResolveFiltersProcess(edaCase, config);
        case EdaData.Activities.Deduplication:
          return new Processes.Filters.DeduplicationProcess(edaCase, config);
        case EdaData.Activities.Nist:
          return new Processes.Filters.NistProcess(edaCase, config);
        case EdaData.Activities.ResolvePeopleMonikers:
          return new Processes.Filters.ResolvePeopleMonikersProcess(edaCase, config);
        // Indexing is split across several activities here (PrepareIndexing, Indexing,
        // FinalizeIndexing, plus ReIndex, CompactIndex and RemoveFromIndex), each with its own
        // process class. This switch neither orders nor chains them, so any sequence they need
        // must come from whoever supplies the activity.
        case EdaData.Activities.Indexing:
          return new Processes.Indexing.IndexingProcess(edaCase, config);
        case EdaData.Activities.RemoveFromIndex:
          return new Processes.Indexing.IndexingRemoveProcess(edaCase, config);
        case EdaData.Activities.Search:
          return new Processes.Search.SearchProcess(edaCase, config);
        case EdaData.Activities.ReIndex:
          return new Processes.Indexing.ReIndexProcess(edaCase, config);
        case EdaData.Activities.CompactIndex:
          return new Processes.Indexing.CompactIndexProcess(edaCase, config);
        case EdaData.Activities.FinalizeIndexing:
          return new Processes.Indexing.FinalizeIndexingProcess(edaCase, config);
        case EdaData.Activities.GenerateExport:
          return new Processes.Export.GenerateExportProcess(edaCase, config);
        case EdaData.Activities.Export:
          return new Processes.Export.ExportProcess(edaCase, config);
        case EdaData.Activities.Export32:
          return new Processes.Export.ExportProcess32(edaCase, config);
        case EdaData.Activities.LoadFiles:
          return new Processes.Export.GenerateLoadFilesProcess(edaCase, config);
        case EdaData.Activities.NearDuplicateGroupingDetection:
          return new Processes.Analytics.NearDuplicateGroupingProcess(edaCase, config);
        case EdaData.Activities.PopulateIxvaro:
          return new Processes.Export.PopulateIxvaroProcess(edaCase, config);
        case EdaData.Activities.PopulatePriviDor:
          return new Processes.Export.PopulatePriviDorProcess(edaCase, config);
        case EdaData.Activities.EmailHash:
          return new Processes.EmailHashing.EmailHashingProcess(edaCase, config);
        case EdaData.Activities.CommunicationHashing:
          return new Processes.CommunicationHashing.CommunicationHashingProcess(edaCase, config);
        case EdaData.Activities.FileDelete:
          return new Processes.Admin.FileDeleteProcess(edaCase, config);
        case EdaData.Activities.DocumentDelete:
          return new Processes.Admin.DocumentDeleteProcess(edaCase, config);
        case EdaData.Activities.FinalizeAnalysis:
          return new Processes.Analysis.FinalizeAnalysisProcess(edaCase, config);
        case EdaData.Activities.FinalizeProcessing:
          return new Processes.SessionProcessing.FinalizeProcessingProcess(edaCase, config);
        case EdaData.Activities.FinalizeExport:
          return new Processes.Export.FinalizeExportProcess(edaCase, config);
        case EdaData.Activities.PrepareIxvaroPopulation:
          return new Processes.Export.PrepareIxvaroPopulationProcess(edaCase, config);
        case EdaData.Activities.PreparePriviDorPopulation:
          return new Processes.Export.PreparePriviDorPopulationProcess(edaCase, config);
        case EdaData.Activities.PrepareIndexing:
          return new Processes.Indexing.PrepareIndexingProcess(edaCase, config);
        // Imaging and resizing each have a prepare, work and finalize activity with one process
        // class per step. EDL compatibility has a plain, a by-container and a finalize step. The
        // factory imposes no order on any of them.
        case EdaData.Activities.PrepareNearNativeImaging:
          return new Processes.Imaging.PrepareNearNativeImagingProcess(edaCase, config);
        case EdaData.Activities.NearNativeImaging:
          return new Processes.Imaging.NearNativeImagingProcess(edaCase, config);
        case EdaData.Activities.FinalizeNearNativeImaging:
          return new Processes.Imaging.FinalizeNearNativeImagingProcess(edaCase, config);
        case EdaData.Activities.PrepareResizing:
          return new Processes.Resizing.PrepareResizingProcess(edaCase, config);
        case EdaData.Activities.Resizing:
          return new Processes.Resizing.ResizingProcess(edaCase, config);
        case EdaData.Activities.FinalizeResizing:
          return new Processes.Resizing.FinalizeResizingProcess(edaCase, config);
        case EdaData.Activities.EDLCompatibility:
          return new Processes.EDLCompatibility.EDLCompatibilityProcess(edaCase, config);
        case EdaData.Activities.EDLCompatibilityByContainer:
          return new Processes.EDLCompatibility.EDLCompatibilityByContainerProcess(edaCase, config);
        case EdaData.Activities.FinalizeEDLCompatibility:
          return new Processes.EDLCompatibility.FinalizeEDLCompatibilityProcess(edaCase, config);
        default:
          // Any value without a case ends up here, including a number cast to the enum that names
          // no member. The message is the same fixed text for every unmatched value.
          throw new EdaProcessAbortException("No supported activity was specified by the service.");
      }
    }
  }
}
