namespace DiscoveryPortal.Ixvaro.Api;

using IXVARO.IxvaroInterop;
using DiscoveryPortal.Common; 
using DiscoveryPortal.Ixvaro.Document;
using VELMELIA.Logging;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// Class <c>IxvaroExporter</c> implements the <c>IIxvaroExporter</c> service and exports Ixvaro files.
/// </summary>
public class IxvaroExporter : IIxvaroExporter
{
  /** Properties **/
  #region Private Properties

  private readonly IImageConvert imageConverter;

  private readonly IxvaroAdapter ixvaroAdapter;

  private const string ExportFileCopySuffix = " (Copy {0})";

  #endregion

  /// <summary>
  /// Class constructor.
  /// </summary>
  public IxvaroExporter(IImageConvert imageConverter, IIxvaroExportRepository ixvaroExportRepository)
  {
    this.imageConverter = imageConverter;

    ixvaroAdapter = new IxvaroAdapter(ixvaroExportRepository);
  }

  /// <summary>
  /// Copies the export files of a single document to the destination directory.
  /// </summary>
  /// <param name="ixvaroCaseId">Id of the case to export files from.</param>
  /// <param name="caseConfigurationPath">Path of the case configuration.</param>
  /// <param name="ixvaroExport">Relevant export definition.</param>
  /// <param name="exportNativesAsLinks">Whether native files are referenced in place instead of copied.</param>
  /// <param name="batchIds">Ids of the documents of the current batch.</param>
  /// <param name="destination">Directory the files are written to.</param>
  /// <param name="document">Document whose files are exported.</param>
  /// <param name="cancellationToken">Token to cancel the export.</param>
  /// <returns>Number of files exported.</returns>
  public int ExportFile(IxvaroCaseId ixvaroCaseId, string caseConfigurationPath, IxvaroExport ixvaroExport, bool exportNativesAsLinks, IList<IxvaroDocumentId> batchIds, DirectoryPath destination, IXVARO.IxvaroInterop.Document.ConcreteIxvaroDocument document, CancellationToken cancellationToken)
  {
    // Started before the try so the finally block can report the total elapsed time.
    Stopwatch watch = Stopwatch.StartNew();
    
    try
    {
      int totalFilesExported = 0;

      // Checked before any work, and again for each file below, so a cancelled export stops
      // between files, never within a copy.
      cancellationToken.ThrowIfCancellationRequested();
      // DocumentId is cast to int to compare it with the IXVARO document Id. A missing match returns
      // 0 files.
      var exportableDocument = ixvaroExport.ExportableDocuments.FirstOrDefault(e => (int)e.DocumentId == document.Id);
      if (exportableDocument == null)
      {
        Log.Warning($"Could not find matching document for ID: {document.Id}.");
        return totalFilesExported;
      }

      // Iterates a copy because entries are removed from exportableDocument.ExportFilePaths inside
      // the loop. Removing from the dictionary being enumerated would throw
      // InvalidOperationException.
      var exportFilePaths = new Dictionary<string, FilePath> (exportableDocument.ExportFilePaths);
      var pageFilePaths = document.Pages.Select(p => p.Image.Path);

      foreach (var key in exportFilePaths.Keys)
      {
        cancellationToken.ThrowIfCancellationRequested();
        // The first character of the key must be a digit naming the ExportFileType. A non-digit
        // throws FormatException, and an empty key throws ArgumentOutOfRangeException.
        ExportFileType fileType = (ExportFileType)int.Parse(key.Substring(0, 1));
        FilePath sourceFilePath = exportFilePaths[key];
        
        // Remove regardless of file exists.
        exportableDocument.ExportFilePaths.Remove(key);
        // The entry has already been removed, so a missing source file is logged once and never
        // retried.
        if (sourceFilePath.Exists)
        {
          switch (fileType)
          {
            case ExportFileType.Native:
              if (exportNativesAsLinks)
              {
                exportableDocument.AddNativeFilePath(sourceFilePath);
                ++totalFilesExported;
              }
              else
              {
                // Natives are named by DocID, or by the padded Id without one, and copied with
                // overwrite. A second native with the same DocID and extension replaces the first,
                // unlike text files, which get a copy suffix.
                var nativeDestinationPath = new FilePath(PathUtils.Combine(destination.FullPath, $"{(!string.IsNullOrEmpty(document.DocID) ? document.DocID : $"{document.Id:D8}")}{sourceFilePath.Extension}"));
                // Here continue leaves the switch and moves to the next key, so a failed copy adds
                // no path and no count.
                if (!ExportFile(sourceFilePath, nativeDestinationPath)) continue;
                exportableDocument.AddNativeFilePath(nativeDestinationPath);
                ++totalFilesExported;
              }
              break;
            case ExportFileType.Text:
              var suffix = string.Empty;
              // Numbering starts at 2. If "ABC.txt" exists, the next name tried is "ABC (Copy
              // 2).txt", then "ABC (Copy 3).txt".
              var copyNumber = 2;
              FilePath destinationPath;
              do
              {
                // Without a DocID, the numeric Id is zero-padded to eight digits, e.g. 42 becomes
                // "00000042".
                var destinationFileName = !string.IsNullOrEmpty(document.DocID) ? document.DocID : $"{document.Id:D8}";
                destinationPath = new FilePath(PathUtils.Combine(destination.FullPath, $"{destinationFileName}{suffix}{sourceFilePath.Extension}"));
                if (!destinationPath.Exists) break;
                suffix = string.Format(ExportFileCopySuffix, copyNumber);
                ++copyNumber;
              }
              while (destinationPath.Exists);
              if (!ExportFile(sourceFilePath, destinationPath)) continue;
              exportableDocument.AddTextFilePath(destinationPath);
              ++totalFilesExported;
              break;
            // Image
            case ExportFileType.Image:
              // Derive the file name (without extension) without Ixvaro APIs.
              var path = sourceFilePath;
              var fileNameWithoutExtension = path.GetFileNameWithoutExtension();
              var extension = string.Empty;
              foreach (var filePath in  pageFilePaths)
              {
                // Only a page path that is the tail of the source path is used. If none matches,
                // the name stays the source file name and the extension stays empty.
                if (string.IsNullOrEmpty(filePath) || !path.FullPath.EndsWith(filePath)) continue;
                extension = path.Extension;
                // Builds the output name from the matching page path. For a page path of
                // "00\12\34.tif" with extension ".tif", the text before the extension is
                // "00\12\34". Splitting on '\' and joining gives "001234", and int.Parse turns
                // that into "1234", so leading zeros are dropped. A non-digit segment throws
                // FormatException, and a value beyond int range throws OverflowException.
                fileNameWithoutExtension = int.Parse(string.Concat(filePath.Substring(0, filePath.IndexOf(extension, StringComparison.OrdinalIgnoreCase)).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))).ToString();
                break;
              }

              if (string.IsNullOrEmpty(fileNameWithoutExtension)) continue;

              // The converter writes into the destination itself. Its outcome is read from the
              // Last* members right after this call, so those must not be changed by another
              // conversion in between.
              var conversionStatus = imageConverter.ConvertTiff(path, destination, fileNameWithoutExtension, 1);
              switch (conversionStatus)
              {
                case ConversionStatus.IncorrectInputType:
                case ConversionStatus.NotConverted:
                {
                  Log.Info($"Image file '{path.FullPath}' was not converted.");
                  destinationPath = new FilePath(PathUtils.Combine(destination.FullPath, $"{fileNameWithoutExtension}{extension}"));
                  // A non-TIFF or single-frame image is copied as is under the derived name.
                  if (!ExportFile(sourceFilePath, destinationPath)) continue;
                  Log.Info($"Original file was moved to output directory.");
                  exportableDocument.UpdateImageFilePath(destinationPath);
                  ++totalFilesExported;
                  break;
                }
                case ConversionStatus.ConversionFailure:
                  Log.Error(imageConverter.LastErrorMessage);
                  break;
                case ConversionStatus.SinglePageSuccess:
                  exportableDocument.UpdateImageFilePath(imageConverter.LastOutputFilePath);
                  ++totalFilesExported;
                  break;
                case ConversionStatus.MultiPageSuccess:
                {
                  // A multi-frame result adds one path and one count per output file.
                  foreach (var filePath in imageConverter.LastOutputMultipleFilePaths)
                  {
                    exportableDocument.UpdateImageFilePath(filePath);
                    ++totalFilesExported;
                  }
                  break;
                }
              }

              break;
          }
        }
        else
        {
          Log.Error($"The export file '{sourceFilePath.FullPath}' does not exist.");
        }
      }      
      
      return totalFilesExported;
    }
    finally
    {
      // Runs on success, on cancellation and on any exception, so the timing and parameters are
      // always logged.
      Log.Debug($"IxvaroExporter.ExportFiles() completed in {watch.ElapsedMilliseconds}ms.");
      var paramDebugBatchIds = batchIds != null && batchIds.Any() ? string.Join(", ", batchIds) : "<none>";
      Log.Debug($"Parameters: ixvaroCaseId: '{ixvaroCaseId}'; caseConfigurationPath: '{caseConfigurationPath}'; exportNativesAsLinks: {exportNativesAsLinks}; batchIds: {paramDebugBatchIds}");
    }
  }

  /// <summary>
  /// Copies the export files for the selected documents of the batch to the export directory,
  /// which is created if it does not exist, and completes the export.
  /// </summary>
  /// <param name="ixvaroCaseId">Id of the case to export files from.</param>
  /// <param name="caseConfigurationPath">Path of the case configuration.</param>
  /// <param name="ixvaroExport">Relevant export definition.</param>
  /// <param name="exportNativesAsLinks">Whether native files are referenced in place instead of copied.</param>
  /// <param name="batchIds">Ids of the documents to export.</param>
  /// <param name="cancellationToken">Token to cancel the export.</param>
  public void ExportFiles(IxvaroCaseId ixvaroCaseId, string caseConfigurationPath, IxvaroExport ixvaroExport, bool exportNativesAsLinks, IList<IxvaroDocumentId> batchIds, CancellationToken cancellationToken)
  {
    // Started before the try so the finally block can report the total elapsed time.
    Stopwatch watch = Stopwatch.StartNew();
    
    try
    {
      // The case is opened from its configuration path before the selected documents are read from
      // it.
      IxvaroCase ixvaroCase = ixvaroAdapter.OpenCase(caseConfigurationPath);

      // Create export directory if not exists.
      var expDestination = new DirectoryPath(PathUtils.Combine(ixvaroExport.ExportDirectory, (string)ixvaroExport.ExportId));     
      // Must exist before any copy or conversion writes into it.
      expDestination.EnsureExists();

      ixvaroExport.State = ExportState.InProgress;

      // Attachments processed after their parents.
      var selectedDocuments = ixvaroAdapter.GetSelectedDocuments(ixvaroCase, ixvaroExport.SelectedTagName, batchIds).OrderBy(d => d.AttachmentParentID).ThenBy(d => d.IsAttachment).ToList();
      var selectedDocumentIds = selectedDocuments.Select(d => d.Id);
      // Only definitions of documents selected in this batch are considered. A selected document
      // without a definition is logged and skipped.
      var exportableDocuments = ixvaroExport.ExportableDocuments.Where(d => selectedDocumentIds.Contains((int)d.DocumentId)).ToList();

      // A metadata-only export is completed without copying any files. The directory is still
      // created and the state is still set to InProgress first.
      if (ixvaroExport.FileCount == 0 && ixvaroExport.MetadataCount > 0)
      {
        CompleteExport(ixvaroCaseId, ixvaroExport, ixvaroExport.MetadataCount);
        return;
      }

      int totalFilesExported = 0;

      foreach (var document in selectedDocuments)
      {
        cancellationToken.ThrowIfCancellationRequested();
        // Matches by document Id. A document without an exportable definition is logged and
        // skipped without stopping the batch.
        var exportableDocument = exportableDocuments.FirstOrDefault(e => (int)e.DocumentId == document.Id);
        if (exportableDocument == null)
        {
          Log.Warning($"Could not find matching document for ID: {document.Id}.");
          continue;
        }

        var exportFilePaths = new Dictionary<string, FilePath> (exportableDocument.ExportFilePaths);
        var pageFilePaths = document.Pages.Select(p => p.Image.Path);

        foreach (var key in exportFilePaths.Keys)
        {
          cancellationToken.ThrowIfCancellationRequested();
          ExportFileType fileType = (ExportFileType)int.Parse(key.Substring(0, 1));
          FilePath sourceFilePath = exportFilePaths[key];
          
          // Remove regardless of file exists.
          exportableDocument.ExportFilePaths.Remove(key);
          if (sourceFilePath.Exists)
          {
            switch (fileType)
            {
              case ExportFileType.Native:
                if (exportNativesAsLinks)
                {
                  exportableDocument.AddNativeFilePath(sourceFilePath);
                  ++totalFilesExported;
                }
                else
                {
                  var nativeDestinationPath = new FilePath(PathUtils.Combine(expDestination.FullPath, $"{(!string.IsNullOrEmpty(document.DocID) ? document.DocID : $"{document.Id:D8}")}{sourceFilePath.Extension}"));
                  // Here break only leaves the switch, so progress is still reported after a
                  // failed copy.
                  if (!ExportFile(sourceFilePath, nativeDestinationPath)) break;
                  exportableDocument.AddNativeFilePath(nativeDestinationPath);
                  ++totalFilesExported;
                }
                break;
              case ExportFileType.Text:
                var suffix = string.Empty;
                var copyNumber = 2;
                FilePath destinationPath;
                do
                {
                  var destinationFileName = !string.IsNullOrEmpty(document.DocID) ? document.DocID : $"{document.Id:D8}";
                  destinationPath = new FilePath(PathUtils.Combine(expDestination.FullPath, $"{destinationFileName}{suffix}{sourceFilePath.Extension}"));
                  if (!destinationPath.Exists) break;
                  suffix = string.Format(ExportFileCopySuffix, copyNumber);
                  ++copyNumber;
                }
                while (destinationPath.Exists);
                if (!ExportFile(sourceFilePath, destinationPath)) break;
                exportableDocument.AddTextFilePath(destinationPath);
                ++totalFilesExported;
                break;
              // Image
              case ExportFileType.Image:
                // Derive the file name (without extension) without Ixvaro APIs.
                var path = sourceFilePath;
                var fileNameWithoutExtension = path.GetFileNameWithoutExtension();
                var extension = string.Empty;
                foreach (var filePath in  pageFilePaths)
                {
                  if (string.IsNullOrEmpty(filePath) || !path.FullPath.EndsWith(filePath)) continue;
                  extension = path.Extension;
                  fileNameWithoutExtension = int.Parse(string.Concat(filePath.Substring(0, filePath.IndexOf(extension, StringComparison.OrdinalIgnoreCase)).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))).ToString();
                  break;
                }

                if (string.IsNullOrEmpty(fileNameWithoutExtension)) break;

                var conversionStatus = imageConverter.ConvertTiff(path, expDestination, fileNameWithoutExtension, 1);
                switch (conversionStatus)
                {
                  case ConversionStatus.IncorrectInputType:
                  case ConversionStatus.NotConverted:
                  {
                    Log.Info($"Image file '{path.FullPath}' was not converted.");
                    destinationPath = new FilePath(PathUtils.Combine(expDestination.FullPath, $"{fileNameWithoutExtension}{extension}"));
                    if (!ExportFile(sourceFilePath, destinationPath)) break;
                    Log.Info($"Original file was moved to output directory.");
                    exportableDocument.UpdateImageFilePath(destinationPath);
                    ++totalFilesExported;
                    break;
                  }
                  case ConversionStatus.ConversionFailure:
                    Log.Error(imageConverter.LastErrorMessage);
                    break;
                  case ConversionStatus.SinglePageSuccess:
                    exportableDocument.UpdateImageFilePath(imageConverter.LastOutputFilePath);
                    ++totalFilesExported;
                    break;
                  case ConversionStatus.MultiPageSuccess:
                  {
                    foreach (var filePath in imageConverter.LastOutputMultipleFilePaths)
                    {
                      exportableDocument.UpdateImageFilePath(filePath);
                      ++totalFilesExported;
                    }
                    break;
                  }
                }

                break;
            }

            // Raised once for each existing source file with the running total, whether or not its
            // copy or conversion added to it.
            ExportProgress?.Invoke(totalFilesExported);
          }
          else
          {
            Log.Error($"The export file '{sourceFilePath.FullPath}' does not exist.");
          }
        }    
        
        // Update every time.
        ixvaroAdapter.UpdateExport(ixvaroCaseId, ixvaroExport);
      }

      // Runs only when the loop finishes. On cancellation the exception skips it, and the export
      // keeps its last saved state.
      CompleteExport(ixvaroCaseId, ixvaroExport, totalFilesExported);
    }
    finally
    {
      Log.Debug($"IxvaroExporter.ExportFiles() completed in {watch.ElapsedMilliseconds}ms.");
      var paramDebugBatchIds = batchIds != null && batchIds.Any() ? string.Join(", ", batchIds) : "<none>";
      Log.Debug($"Parameters: ixvaroCaseId: '{ixvaroCaseId}'; caseConfigurationPath: '{caseConfigurationPath}'; exportNativesAsLinks: {exportNativesAsLinks}; batchIds: {paramDebugBatchIds}");
    }
  }

  /// <summary>
  /// Gets a set of file counts for a given case and export.
  /// </summary>
  /// <param name="ixvaroCaseId">Id of the case that holds the export definition.</param>
  /// <param name="ixvaroExportId">Id of the export to count files.</param> 
  public FileCounts GetFileCounts(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
  {
    Stopwatch watch = Stopwatch.StartNew();
    
    try
    {
      // A missing export definition gives all counts as zero instead of failing.
      IxvaroExport ixvaroExport = ixvaroAdapter.GetExportDefinition(ixvaroCaseId, ixvaroExportId);
    
      return new FileCounts 
      {
        ImageFileCount = ixvaroExport?.ImageFileCount ?? 0,
        NativeFileCount = ixvaroExport?.NativeFileCount ?? 0,
        TextFileCount = ixvaroExport?.TextFileCount ?? 0,
      };
    }
    finally
    {
      Log.Debug($"IxvaroExporter.GetFileCounts() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{ixvaroExportId}' in {watch.ElapsedMilliseconds}ms.");
    }
  }

  /// <summary>
  /// Removes the Ixvaro export and its associated data from the database.
  /// </summary>
  /// <param name="ixvaroCaseId">Id of the case that holds the export definition.</param>
  /// <param name="ixvaroExportId">Id of the export to remove.</param>
  public void RemoveExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
  {
    ixvaroAdapter.RemoveExport(ixvaroCaseId, ixvaroExportId);
  }
  
  /// <summary>
  /// Event fires when the export thread has completed. Callback to the client that export operation is complete.
  /// </summary>
  public event ExportCompleteDelegate ExportComplete;

  /// <summary>
  /// Event fires to indicate incremental progress for an export process depending on document batch size. Callback to the client indicating document progress.
  /// </summary>
  public event ExportProgressDelegate ExportProgress;

  /// <summary>
  /// Copy source path to destination path. Overwrites when file exists.
  /// </summary>
  /// <param name="sourcePath">Full file path to be copied.</param>
  /// <param name="destinationPath">Destination file path.</param>
  /// <returns>Returns true on success false if export fails.</returns> 
  private static bool ExportFile(FilePath sourcePath, FilePath destinationPath)
  {
    try
    {
      // The true argument overwrites an existing destination file. Any copy error is logged and
      // returned as false, so one bad file does not stop the export.
      sourcePath.CopyTo(destinationPath, true);
      return true;
    }
    catch (Exception exc)
    {
      Log.Error($"Error exporting file '{sourcePath.FullPath}' to '{destinationPath.Directory.FullPath}'. Exception: {exc.ToLogMessage()}");
      return false;
    }
  }
  
  /// <summary>
  /// Updates the given export definition's state to complete and updates it in the database.
  /// </summary>
  /// <param name="ixvaroCaseId">Id of the case that holds the export.</param>
  /// <param name="ixvaroExport">The export definition to complete.</param>
  public void CompleteExport(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, int totalFilesExported = 0)
  {
    // The state is saved together with the rest of the export definition, including the file paths
    // gathered during the run.
    ixvaroExport.State = ExportState.Complete;
    ixvaroAdapter.UpdateExport(ixvaroCaseId, ixvaroExport);
    ExportComplete?.Invoke(totalFilesExported);
  }

  /// <summary>
  /// Reports the number of exported files to the client asynchronously.
  /// </summary>
  public void ReportExportProgress(int totalFilesExported)
  {
    // Progress is reported without waiting for the handlers. Nothing is sent when no handler is
    // attached, and a failing handler is logged so it cannot end the process from the pool thread.
    if (ExportProgress is { } handler) ThreadPool.QueueUserWorkItem(_ =>
    {
      try { handler(totalFilesExported); }
      catch (Exception ex) { Log.Warning($"Export progress could not be reported: {ex.Message}"); }
    });
  }
}
