using System.IO;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Files taken out of containers and cached on disk, with a database row per inventory id.
    /// </summary>
    public interface IExtractedFilesModel
    {
        /// <summary>
        /// Records a cached file for an item along with the name and size to show when it is
        /// downloaded.
        /// </summary>
        void AddFileToCache(int inventoryId, string inputFilePath, string downloadFileTitle, long size);
        /// <summary>
        /// Deletes the extracted file from the cache.
        /// Deletes the row from the database.
        /// Does not delete the containing directory even if it is empty.
        /// </summary>
        void DeleteItem(int inventoryId);
        DocumentCacheState GetCacheState(int inventoryId);
        string GetDownloadFileName(int inventoryId);
        /// <summary>
        /// The caller owns the stream it gets back and must close it.
        /// </summary>
        Stream GetExtractedFileStream(int inventoryId);
        /// <summary>
        /// Marks the cache entry as failed, keeping the message so the failure can be shown.
        /// </summary>
        void LogAsError(int inventoryId, string errorMessage);
        /// <summary>
        /// Clears cache entries by age; the test contract can age rows to trigger it.
        /// </summary>
        void PerformMaintenance();
    }

    /// <summary>
    /// Test hooks to age cache rows and read back their count and last access time.
    /// </summary>
    public interface IExtractedFilesModelTests : IExtractedFilesModel
    {
        /// <summary>
        /// Returns how many rows were aged, which may be fewer than asked if the cache holds fewer.
        /// </summary>
        int SetItemsToOldDate(int numberOfItems);
        int GetCountOfItems();
        System.DateTime GetLastAccessedTime(int inventoryId);
    }
}
