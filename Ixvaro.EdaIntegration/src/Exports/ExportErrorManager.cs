using System;
using System.Collections.Generic;
using System.Linq;
using Ixvaro.EdaIntegration.Exceptions;
using IXVARO.Eda.Models;
using EdaIntegrationContract.Exceptions;

namespace Ixvaro.EdaIntegration.Exports
{
  /// <summary>
  /// The EDA export errors manager
  /// </summary>
  public class ExportErrorManager : EdaIntegrationContract.Exports.IExportErrorManager
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ExportErrorManager"/> class
    /// </summary>
    /// <param name="edaCase">The eda case model</param>
    /// <param name="exportId">The export ID</param>
    internal ExportErrorManager(IEdaCase edaCase, int exportId)
    {
      this.EdaCase = edaCase;
      this._exportId = exportId;

    }
    #endregion

    #region IExportErrorManager Methods

    /// <summary>
    /// Gets all export errors
    /// </summary>
    /// <returns>All the export errors</returns>
    /// <param name="filter">Exception filters</param>
    /// <param name="excludeItems">Exclude items?</param>
    public IEnumerable<EdaIntegrationContract.Exports.IExportError> All(EdaIntegrationContract.Exceptions.IExceptionFilter filter = null, bool excludeItems = false)
    {
      // Paging is keyed on the last error ID yielded, starting at -1, so each query returns errors
      // after that ID rather than by offset.
      var lastItemId = -1;
      var nReturned = 100;

      var filters = ExceptionManager.ConvertToEdaFilters(filter);

      // A page shorter than 100 ends the loop; a final page of exactly 100 costs one more query
      // that returns nothing.
      while (nReturned == 100)
      {
        // With no filter, exceptions for excluded documents are included by default.
        var errors = EdaCase.ExportModel.GetFilteredErrors(_exportId, lastItemId, 100, filters, filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems).ToList();

        // File names are fetched per page in one call; a missing key for any error ID throws while
        // the page is built.
        var fileNames = EdaCase.ExportModel.GetFileNamesForErrors(errors.Select(x => x.Id));
        var apiErrors = errors
                        .Select(x => new ExportError(x, fileNames[x.Id]))
                        .ToList();
        // Records the page size before yielding, because the caller may stop enumerating partway
        // through.
        nReturned = apiErrors.Count;
        foreach (var x in apiErrors)
        {
          // This is an iterator, so nothing runs until enumeration, and each page is queried only
          // when the caller reaches it.
          yield return x;

          // Set after the yield, so if the caller stops early, the cursor never advances past an
          // error it did not receive.
          lastItemId = x.Id;
        }
      }
    }


    /// <summary>
    /// Are there export errors?
    /// </summary>
    /// <param name="filter">Filters</param>
    /// <param name="excludeItems">Exclude items?</param>
    /// <returns>True if there are export errors</returns>
    public bool Any(EdaIntegrationContract.Exceptions.IExceptionFilter filter = null, bool excludeItems = false)
    {
      var filters = ExceptionManager.ConvertToEdaFilters(filter);
      return EdaCase.ExportModel.AnyFilteredExportErrors(_exportId, filters, filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems);
    }


    /// <summary>
    /// Are there excluded items
    /// </summary>
    /// <returns>True if there are excluded items</returns>
    public bool AnyExcludedItems()
    {
      return this.EdaCase.ExportModel.AnyExcludedItems();
    }


    /// <summary>
    /// Gets the specified export error
    /// </summary>
    /// <param name="exportErrorId">The export error ID</param>
    /// <returns>The export error</returns>
    public EdaIntegrationContract.Exports.IExportError ById(int exportErrorId)
    {
      var exportError = this.EdaCase.ExportModel.GetExportErrorById(exportErrorId, _exportId);
      // A missing error is reported as an API exception rather than returned as null.
      if (exportError == null)
      {
        throw new EdaIntegrationContract.EdaApiException("The requested error does not exist " + exportErrorId);
      }
      var fileName = this.EdaCase.ExportModel.GetFileNamesForErrors(new[] { exportError.Id });

      return new ExportError(exportError, fileName[exportError.Id]);
    }


    /// <summary>
    /// Generate a checksum for export errors
    /// </summary>
    /// <param name="excludeItems">Whether or not excluded items should be excluded</param>
    /// <returns>A long checksum value representing the export errors</returns>
    public long Checksum(bool excludeItems = false)
    {
      return this.EdaCase.ExportModel.GetExportErrorChecksum(_exportId, excludeItems);
    }


    /// <summary>
    /// Gets the count for export errors
    /// </summary>
    /// <param name="filter">Filters</param>
    /// <param name="excludeItems">Exclude items?</param>
    /// <returns>The count for the exports errors</returns>
    public int Count(EdaIntegrationContract.Exceptions.IExceptionFilter filter = null, bool excludeItems = false)
    {
      var filters = ExceptionManager.ConvertToEdaFilters(filter);
      return EdaCase.ExportModel.GetFilteredErrorsCount(_exportId, filters, filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems);
    }


    /// <summary>
    /// Dismiss export errors
    /// </summary>
    /// <remarks>
    /// If no filter is provided, the items of all export errors will be excluded.
    /// </remarks>
    /// <param name="filter">Filters</param>
    public void DismissErrors(EdaIntegrationContract.Exceptions.IExceptionFilter filter = null)
    {
      // All is lazy, so the errors are read page by page while the item IDs are passed to
      // ExcludeItems.
      var errors = this.All(filter);

      // Dismissing means excluding each error's document, so several errors on one document yield
      // that document ID more than once.
      this.ExcludeItems(errors.Select(e => e.DocumentId));
    }


    /// <summary>
    /// Excludes items from an export
    /// </summary>
    /// <param name="inventoryIds">inventory ids</param>
    public void ExcludeItems(IEnumerable<int> inventoryIds)
    {
      this.EdaCase.ExportModel.ExcludeItems(inventoryIds);
    }


    /// <summary>
    /// Retrieves the unique values for a particular exception filter
    /// </summary>
    /// <param name="filterType"></param>
    /// <param name="excludeItems"></param>
    /// <returns>ExceptionFilterValues</returns>
    public IEnumerable<EdaIntegrationContract.Exceptions.IExceptionFilterValue> FilterValues(EdaIntegrationContract.Exceptions.ExceptionFilterType filterType, bool excludeItems = false)
    {
      return this.EdaCase.ExportModel.GetExceptionFilterValues(_exportId, filterType.ToEdaExceptionFilterType(), excludeItems)
                                     .Select(x => new ExceptionFilterValue(x));
    }


    /// <summary>
    /// Get the last export error ID
    /// </summary>
    /// <param name="excludeItems">Exclude items</param>
    /// <returns></returns>
    public int LastExportErrorId(bool excludeItems = false)
    {
      return this.EdaCase.ExportModel.GetLastExportErrorId(_exportId, excludeItems);
    }


    /// <summary>
    /// Retrieves the next page (of specified size) of export errors, based on the previous page
    /// </summary>
    /// <param name="lastItemId">The ID of the last export error of the previous page</param>
    /// <param name="pageSize">The page size; how many to return</param>
    /// <param name="filter">The filter(s)</param>
    /// <param name="excludeItems">Exclude items?</param>
    /// <returns>The next page of export errors</returns>
    public IEnumerable<EdaIntegrationContract.Exports.IExportError> NextPage(int lastItemId, int pageSize, 
      EdaIntegrationContract.Exceptions.IExceptionFilter filter = null, bool excludeItems = false)
    {
      var filters = ExceptionManager.ConvertToEdaFilters(filter);
      var errors = this.EdaCase.ExportModel.GetFilteredErrors(_exportId, lastItemId, pageSize, filters, filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems).ToList();

      var fileNames = this.EdaCase.ExportModel.GetFileNamesForErrors(errors.Select(x => x.Id));

      // Materialised with ToList so the file name lookups happen here and not when the caller
      // enumerates the result.
      return errors.Select(x => new ExportError(x, fileNames[x.Id])).ToList();
    }


    /// <summary>
    /// Retries some export errors
    /// </summary>
    /// <param name="exportErrors">export errors</param>
    public void ReTry(IEnumerable<EdaIntegrationContract.Exports.IExportError> exportErrors)
    {
      // The cast requires errors created by this library; any other IExportError implementation
      // throws InvalidCastException.
      var edaErrors = exportErrors.Select(p => ((ExportError)p).ToModel()).ToList();

      this.EdaCase.ExportItemsModel.RetryExportErrors(_exportId, edaErrors);
    }


    /// <summary>
    /// Retries all export errors
    /// </summary>
    /// <param name="filter">Filter to determine export errors to retry</param>
    /// <param name="exportErrorsToExclude">Any export errors to exclude from the list of retried exports</param>
    /// <param name="excludeItems">Exclude items?</param>
    public void ReTryAll(EdaIntegrationContract.Exceptions.IExceptionFilter filter = null, IEnumerable<EdaIntegrationContract.Exports.IExportError> exportErrorsToExclude = null, bool excludeItems = false)
    {
      // A null exclusion list becomes empty, so the Where filter below is skipped.
      var itemIdsToExclude = exportErrorsToExclude?.Select(p => p.Id)?.ToList() ?? new List<int>();
      var AllErrors = this.All(filter, excludeItems);
      if (itemIdsToExclude.Any())
      {
        // Errors are matched by error ID, not document ID.
        AllErrors = AllErrors.Where(p => !itemIdsToExclude.Contains(p.Id));
      }
      // The sequence is still lazy here, so RetryExportErrors drives the paging queries through
      // All.
      this.EdaCase.ExportItemsModel.RetryExportErrors(_exportId, AllErrors.Select(p => ((ExportError)p).ToModel()));
    }


    /// <summary>
    /// Saves export error type data in a csv file
    /// </summary>
    /// <param name="filename">filename</param>
    /// <param name="filter">Filters</param>
    /// <param name="errorIdsToSkip">IDs of export errors to skip when saving, to allow for exclusion when saving</param>
    /// <param name="excludeItems">Exclude items?</param>
    public void SaveAllToCsv(string filename, EdaIntegrationContract.Exceptions.IExceptionFilter filter,
      IEnumerable<int> errorIdsToSkip = null, bool excludeItems = false)
    {
      var filters = ExceptionManager.ConvertToEdaFilters(filter);

      // Save to file
      this.EdaCase.ExportModel.SaveToFileFiltered(
        filename: filename,
        exportId: _exportId,
        exceptionFilters: filters,
        errorIdsToSkip: errorIdsToSkip,
        includeFilteredDocuments: filter?.IncludeExceptionsForExcludedDocuments ?? true,
        excludeItems: excludeItems);
    }


    /// <summary>
    /// Saves excluded export errors to a csv file
    /// </summary>
    /// <param name="filename">The file name to save the export errors to</param>
    /// <param name="append">Whether or not to append the export errors to the end of the file</param>
    public void SaveExcludedToCsv(string filename, bool append)
    {
      this.EdaCase.ExportModel.SaveExcludedExportErrorsToFile(filename, append);
    }


    /// <summary>
    /// Saves export errors to a csv file
    /// </summary>
    /// <param name="filename">The file name to save errors to</param>
    /// <param name="errorIdsToSave">Error IDs of the errors to save, which may be filtered by the user</param>
    public void SaveSelectedToCsv(string filename, IEnumerable<int> errorIdsToSave)
    {
      // The final true is passed the same way as writeHeader in SaveAllToCsv.
      this.EdaCase.ExportModel.SaveToFileSelected(filename, _exportId, errorIdsToSave, true);
    }


    #endregion

    #region Private Fields

    private readonly IEdaCase EdaCase;
    private readonly int _exportId;

    #endregion
  }
}
