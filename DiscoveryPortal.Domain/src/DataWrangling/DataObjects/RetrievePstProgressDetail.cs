namespace DiscoveryPortal.Domain.DataWrangling.DataObjects;

/// <summary>
/// One progress snapshot for a mailbox archive being read. FileCompleted and FileCancelled are
/// separate flags, and nothing here stops both from being set or makes either exclusive.
/// </summary>
public sealed record RetrievePstProgressDetail
{
    /// <summary>
    /// Gets or initializes the document count.
    /// </summary>
    public int DocumentCount { get; init; }

    /// <summary>
    /// Gets or initializes the elapsed time.
    /// </summary>
    public TimeSpan ElapsedTime { get; init; }

    /// <summary>
    /// Gets or initializes a value indicating whether the file was cancelled.
    /// </summary>
    public bool FileCancelled { get; init; }

    /// <summary>
    /// Gets or initializes a value indicating whether the file was completed.
    /// </summary>
    public bool FileCompleted { get; init; }

    /// <summary>
    /// Gets or initializes the file name.
    /// </summary>
    public string FileName { get; init; }

    /// <summary>
    /// Gets or initializes the file size.
    /// </summary>
    public long FileSize { get; init; }

    /// <summary>
    /// Gets or initializes the folder name.
    /// </summary>
    public string FolderName { get; init; }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString() =>
        $"Elapsed Time: {ElapsedTime:hh\\:mm\\:ss\\.fff}; File Name: {FileName}; Folder Name: {FolderName}; Document Count: {DocumentCount:N0}; File Size: {FileSize:N0} bytes; Completed: {FileCompleted}; Cancelled: {FileCancelled}.";
}
