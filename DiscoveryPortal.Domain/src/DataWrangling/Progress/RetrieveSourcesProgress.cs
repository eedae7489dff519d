namespace DiscoveryPortal.Domain.DataWrangling.Progress;

/// <summary>
/// Holds the Data Wrangler Retrieve Sources progress.
/// <remarks>
/// Contains many large-object references that need to be updated at times, so this
/// class needs to not be immutable.
/// We seal this class because otherwise, during inheritance, a code monkey
/// could entirely break the ToString method (since it would be called by a parent,
/// but none of the child properties would show).
/// </remarks>
/// </summary>
public sealed record RetrieveSourcesProgress
{
    public string CurrentDirectory { get; init; }
    public string CurrentFile { get; init; }
    public string CurrentFiletype { get; init; }
    public int DirectoriesVisited { get; init; }
    public int FilesRetrieved { get; init; }
    /// <summary>
    /// Size of the file being handled now, kept apart from the running FilesSize total.
    /// </summary>
    public long CurrentFileSize { get; init; }
    public long FilesSize { get; init; }
    public bool RetrievalCancelled { get; init; }
    public bool RetrievalComplete { get; init; }
    public bool EnhancedFileIdentification { get; init; }
    /// <summary>
    /// Only mutable member; every other value is fixed at construction and changes only through a
    /// with-expression copy.
    /// </summary>
    public TimeSpan RetrievalElapsedTime { get; set; }

    /// <summary>
    /// Declared by hand rather than as a positional record, so RetrievalElapsedTime stays outside
    /// the constructor and outside Deconstruct.
    /// </summary>
    public RetrieveSourcesProgress(string CurrentDirectory,
        string CurrentFile,
        string CurrentFiletype,
        int DirectoriesVisited,
        int FilesRetrieved,
        long CurrentFileSize,
        long FilesSize,
        bool RetrievalCancelled,
        bool RetrievalComplete,
        bool EnhancedFileIdentification)
    {
        this.CurrentDirectory = CurrentDirectory;
        this.CurrentFile = CurrentFile;
        this.CurrentFiletype = CurrentFiletype;
        this.DirectoriesVisited = DirectoriesVisited;
        this.FilesRetrieved = FilesRetrieved;
        this.CurrentFileSize = CurrentFileSize;
        this.FilesSize = FilesSize;
        this.RetrievalCancelled = RetrievalCancelled;
        this.RetrievalComplete = RetrievalComplete;
        this.EnhancedFileIdentification = EnhancedFileIdentification;
        // Always starts at zero, so a newly built progress reports no elapsed time until a caller
        // sets it.
        RetrievalElapsedTime = TimeSpan.Zero;
    }

    /// <summary>
    /// Returns the ten constructor values in constructor order; RetrievalElapsedTime is not
    /// returned, so deconstructing and rebuilding drops it back to zero.
    /// </summary>
    public void Deconstruct(out string CurrentDirectory,
        out string CurrentFile,
        out string CurrentFiletype,
        out int DirectoriesVisited,
        out int FilesRetrieved,
        out long CurrentFileSize,
        out long FilesSize,
        out bool RetrievalCancelled,
        out bool RetrievalComplete,
        out bool EnhancedFileIdentification)
    {
        CurrentDirectory = this.CurrentDirectory;
        CurrentFile = this.CurrentFile;
        CurrentFiletype = this.CurrentFiletype;
        DirectoriesVisited = this.DirectoriesVisited;
        FilesRetrieved = this.FilesRetrieved;
        CurrentFileSize = this.CurrentFileSize;
        FilesSize = this.FilesSize;
        RetrievalCancelled = this.RetrievalCancelled;
        RetrievalComplete = this.RetrievalComplete;
        EnhancedFileIdentification = this.EnhancedFileIdentification;
    }
}
