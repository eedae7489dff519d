/*
 * Manages a case's cache of extracted files, forwarding to the extracted files repository and
 * adding case-specific steps. The cache-load buffer is sized from case properties, and a read
 * touches the item before opening its stream. Logging an error first deletes the item, and
 * maintenance is run with the case's retention days.
 */
namespace IXVARO.Eda.Models.CaseModels.Metadata;

using System.Diagnostics.CodeAnalysis;
using System.IO;
using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaData;
using IXVARO.EdaRepository.CaseRepos.Metadata;

[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1312:Variable names must begin with lower-case letter", Justification = "Use of underscore is inline with SQL code and removes ambiguity")]
internal sealed class ExtractedFilesModel : IExtractedFilesModelTests, IExtractedFilesModel
{
    private readonly IEdaCase EdaCase;
    private readonly IExtractedFilesRepository ExFilesRepo;

    internal ExtractedFilesModel(
        IExtractedFilesRepository extractedFilesRepository,
        IEdaCase edaCase)
    {
        this.ExFilesRepo = extractedFilesRepository;
        this.EdaCase = edaCase;
    }

    public void AddFileToCache(int inventoryId, string inputFilePath, string downloadFileTitle, long size)
    {
        // The buffer is the smaller of the configured size converted from megabytes to bytes and
        // the file size. For example, a 10,000-byte file gives a 10,000-byte buffer under any
        // setting of one megabyte or more.
        int bufferBytes = (int)Math.Min(this.EdaCase.Properties.CacheLoadBufferMb.MegaBytesToBytes(), size);
        this.ExFilesRepo.AddFileToCache(inventoryId, inputFilePath, downloadFileTitle, bufferBytes);
    }

    public void DeleteItem(int inventoryId)
    {
        this.ExFilesRepo.DeleteItem(inventoryId);
    }

    public DocumentCacheState GetCacheState(int inventoryId)
    {
        return this.ExFilesRepo.GetCacheState(inventoryId);
    }

    public int GetCountOfItems()
    {
        return this.ExFilesRepo.GetCountOfItems();
    }

    public string GetDownloadFileName(int inventoryId)
    {
        return this.ExFilesRepo.GetDownloadFileName(inventoryId);
    }

    public Stream GetExtractedFileStream(int inventoryId)
    {
        // Touch runs on every read and before the stream is fetched, so it still happens if
        // fetching the stream then fails.
        this.ExFilesRepo.Touch(inventoryId);
        return this.ExFilesRepo.GetExtractedFileStream(inventoryId);
    }

    public DateTime GetLastAccessedTime(int inventoryId)
    {
        return this.ExFilesRepo.GetLastAccessedTime(inventoryId);
    }

    public void LogAsError(int inventoryId, string errorMessage)
    {
        // DeleteItem runs before the error is recorded, so the item's cache entry is removed first
        // and then the message is logged against its id.
        this.DeleteItem(inventoryId);
        this.ExFilesRepo.LogAsError(inventoryId, errorMessage);
    }

    public void PerformMaintenance()
    {
        this.ExFilesRepo.PerformMaintenance(this.EdaCase.Properties.ExtractedFileRetentionDays);
    }

    public int SetItemsToOldDate(int numberOfItems)
    {
        return this.ExFilesRepo.SetItemsToOldDate(numberOfItems);
    }
}
