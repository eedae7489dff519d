namespace IXVARO.EdaRepository.CaseRepos.Metadata;

using System;
using System.IO;

using IXVARO.EdaData;

/// <summary>
/// Extracted Files Cache Repository interface
/// </summary>
public interface IExtractedFilesRepository
{
    /// <summary>
    /// Adds the file to the cache.  Filename <paramref name="inputFilePath"/> will be saved to the DB, 
    /// and read and saved in the cache with the given inventory id. Automatically does a Touch after the save.
    /// </summary>
    /// <param name="inventoryId">Inventory id to associate with the file.</param>
    /// <param name="inputFilePath">The input file path of the file to save.</param>
    /// <param name="downloadFileTitle">The file name to use on disk (might be attached to a doc).</param>
    /// <param name="bufferSize">Size of the buffer for saving the file.</param>
    void AddFileToCache(int inventoryId, string inputFilePath, string downloadFileTitle, int bufferSize);

    /// <summary>
    /// Deletes the item from the cache.
    /// </summary>
    /// <param name="inventoryId">The inventory id.</param>
    void DeleteItem(int inventoryId);

    /// <summary>
    /// Gets the state of the cache on a per inventory item basis.  This is specific to the document if the cache was multi-document
    /// aware.  For instance, if passed 5 inventory ids and the ids have the same document version, the result will have an entry with 
    /// 5 items in the DocumentIds collection -- they are all the live version for one document.  If one of the 5 has dupes, then 4 will
    /// be Live and one Dup in the return, with each having a DocumentIds count of 1.  This is important as it dictates the file name as well,
    /// on an item by item basis.
    /// </summary>
    /// <param name="inventoryId">The inventory id.</param>
    /// <returns>DocumentCacheState enum</returns>
    DocumentCacheState GetCacheState(int inventoryId);

    /// <summary>
    /// Gets the number of items held in the extracted files cache.
    /// </summary>
    int GetCountOfItems();

    /// <summary>
    /// Gets the name of the download file.
    /// </summary>
    /// <param name="inventoryId">The inventory id.</param>
    /// <returns>String representing the filename of the file being extracted.</returns>
    string GetDownloadFileName(int inventoryId);

    /// <summary>
    /// Gets the extracted file stream.
    /// </summary>
    /// <param name="inventoryId"></param>
    /// <returns></returns>
    Stream GetExtractedFileStream(int inventoryId);

    /// <summary>
    /// Gets the last accessed time. If item is not in the cache, the current datetime will be returned.
    /// </summary>
    /// <param name="inventoryId"></param>
    /// <returns></returns>
    DateTime GetLastAccessedTime(int inventoryId);

    /// <summary>
    /// Records an error message against the cache entry for this inventory id.
    /// </summary>
    void LogAsError(int inventoryId, string errorMessage);

    /// <summary>
    /// Performs maintenance on the cache.
    /// </summary>
    /// <param name="numberOfDays">Number of days to keep files.</param>
    void PerformMaintenance(int numberOfDays);

    /// <summary>
    /// Marks the most recently accessed items as older by a hundred years.
    /// Does nothing if passed a number that's less than 1.
    /// </summary>
    /// <param name="numberOfItems">Number of items to perform this to.</param>
    /// <returns>int indicating number of items updated</returns>
    int SetItemsToOldDate(int numberOfItems);

    /// <summary>
    /// Updates the last-accessed time that GetLastAccessedTime reports. AddFileToCache already
    /// calls it after a save, so calling it again there is not needed.
    /// </summary>
    void Touch(int inventoryId);
}
