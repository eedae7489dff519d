namespace IXVARO.EdaData.Sources;

/// <summary>
/// Data Object class that represents the source record in the Source datatable.
/// </summary>
[DebuggerDisplay("Id: {Id}, InventoryState: {InventoryState}, AnalysisState: {AnalysisState}")]
public sealed class Source
{
    /// <summary>
    /// Created only when LooseFiles is first read, so a Source that never touches loose files holds
    /// no list.
    /// </summary>
    private List<string>? looseFiles;

    /// <summary>Gets or sets the number of records that failed to be processed.</summary>
    /// <value>The number of failures.</value>
    public int AnalysisFailures { get; init; }

    /// <summary>Gets or sets the state of the analysis process for this source.</summary>
    /// <value>The state of the analysis.</value>
    public AnalysisState AnalysisState { get; set; }

    /// <summary>Gets or sets the number of records analyzed.</summary>
    /// <value>The number analyzed.</value>
    public int AnalysisYield { get; init; }

    /// <summary>Gets or sets the analysis yield size.</summary>
    /// <value>The analysis yield size.</value>
    public long AnalysisYieldSize { get; init; }

    /// <summary>Gets or sets the number of records analyzed.</summary>
    /// <value>The analyzed.</value>
    public int Analyzed { get; init; }

    /// <summary>Sets and gets files within an archive</summary>
    /// <value>The Archive files.</value>
    public int ArchiveFiles { get; init; }

    /// <summary>Gets and sets the number of archives located in the item</summary>
    /// <value>The archives.</value>
    public int Archives { get; init; }

    /// <summary>Sets and gets the record count</summary>
    /// <value>The record count.</value>
    public int Count { get; init; }

    /// <summary>Gets or sets the created.</summary>
    /// <value>The created.</value>
    public DateTime Created { get; init; }

    /// <summary>Gets or sets the number of hashed files.</summary>
    /// <value>The custom file hashes.</value>
    public int CustomFileHashes { get; init; }

    /// <summary>Gets or sets the number of duplicates detected in a source item.</summary>
    /// <value>The duplicates.</value>
    public int Duplicates { get; init; }

    /// <summary>Gets or sets the duplicates size.</summary>
    /// <value>The duplicates size.</value>
    public long DuplicatesSize { get; init; }

    /// <summary>Gets or sets the email attachments.</summary>
    /// <value>The email attachments.</value>
    public int EmailAttachments { get; init; }

    /// <summary>Gets or sets the number of emails.</summary>
    /// <value>The emails.</value>
    public int Emails { get; init; }

    /// <summary>Gets or sets the number of non-critical errors.</summary>
    /// <value>The errors.</value>
    public int Errors { get; init; }

    /// <summary>Gets or sets the number of critical errors.</summary>
    /// <value>The exceptions.</value>
    public int Exceptions { get; init; }

    /// <summary>Gets or sets the excluded folders.</summary>
    /// <value>The excluded folders.</value>
    public string ExcludedFolders { get; set; } = string.Empty;

    /// <summary>Gets or sets the list of excluded folders.</summary>
    /// <value>The excluded folders list.</value>
    public string[] ExcludedFoldersList
    {
        // Empty segments are dropped, so "a;;b;" reads back as ["a", "b"]. A round trip through
        // this property therefore normalises ExcludedFolders.
        get => ExcludedFolders.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        // Joins without filtering, so empty or ";"-containing entries written here are split
        // differently on the next read. A null array makes string.Join throw
        // ArgumentNullException.
        set => ExcludedFolders = string.Join(";", value);
    }

    /// <summary>Gets or sets the exported.</summary>
    /// <value>The exported.</value>
    public int Exported { get; init; }

    /// <summary>Gets or sets the size of the exported.</summary>
    /// <value>The size of the exported.</value>
    public long ExportedSize { get; init; }

    /// <summary>Gets or sets the export errors.</summary>
    /// <value>The export errors.</value>
    public int ExportErrors { get; init; }

    /// <summary>Gets or sets the failures.</summary>
    /// <value>The failures.</value>
    public int Failures { get; init; }

    /// <summary>Gets or sets the count of top level families in the source.</summary>
    /// <value>The family count.</value>
    public int FamilyCount { get; init; }

    /// <summary>Gets or sets the size of the top level families in the source.</summary>
    /// <value>The size of the family.</value>
    public long FamilySize { get; init; }

    /// <summary>Gets or sets the file type exclusions.</summary>
    /// <value>The file type exclusions.</value>
    public int FileTypeExclusions { get; init; }

    /// <summary>Gets or sets the size of the file type exclusions.</summary>
    /// <value>The size of the file type exclusions.</value>
    public long FileTypeExclusionsSize { get; init; }

    /// <summary>Gets or sets the filter exclusions.</summary>
    /// <value>The filter exclusions.</value>
    public int FilterExclusions { get; init; }

    /// <summary>Gets or sets the size of the filter exclusions.</summary>
    /// <value>The size of the filter exclusions.</value>
    public long FilterExclusionsSize { get; init; }

    /// <summary>Gets or sets the forensic image attachments.</summary>
    /// <value>The forensic image attachments.</value>
    public int ForensicImageAttachments { get; init; }

    /// <summary>Gets or sets the number of forensic images.</summary>
    /// <value>The forensic images.</value>
    public int ForensicImages { get; init; }

    /// <summary>Gets the id.</summary>
    /// <value>The id.</value>
    public int Id { get; init; }

    /// <summary>Gets the Import session id.</summary>
    /// <value>The import session id.</value>
    public int ImportSessionId { get; set; }

    /// <summary>Gets or sets the number inventoried.</summary>
    /// <value>The number inventoried.</value>
    public int Inventoried { get; set; }

    /// <summary>Gets or sets the custodian Id.</summary>
    /// <value>The Custodian Id.</value>
    public int InventoryCstdnId { get; set; }

    /// <summary>Gets or sets the size of the inventoried.</summary>
    /// <value>The size of the inventoried.</value>
    public long InventorySize { get; set; }

    /// <summary>Gets or sets the state of the inventory process on this source.</summary>
    /// <value>The state of the inventory.</value>
    public InventoryState InventoryState { get; set; }

    /// <summary>Gets a value indicating whether UFDR data is present in the source.</summary>
    /// <value>True if this object is ufdr, false if not.</value>
    public bool IsUfdr { get; init; }

    /// <summary>Gets or sets the list of loose files.</summary>
    /// <value>The loose files.</value>
    public List<string> LooseFiles
    {
        // The getter never returns null. Assigning null only clears the backing field, and the
        // next read replaces it with a new empty list.
        get => looseFiles ??= [];
        set => looseFiles = value;
    }

    /// <summary>Gets or sets the number of mailstores located in the source.</summary>
    /// <value>The mailstores.</value>
    public int Mailstores { get; init; }

    /// <summary>Gets or sets the nisted.</summary>
    /// <value>The read only products.</value>
    public int Nisted { get; init; }

    /// <summary>Gets or sets the size of the read-only products.</summary>
    /// <value>The size of the ROP (Read only products).</value>
    public long NistedSize { get; init; }

    /// <summary>Gets or sets the size of the source item.</summary>
    /// <value>The size.</value>
    public long Size { get; init; }

    /// <summary>Gets or sets the state of the source.</summary>
    /// <value>The state of the source.</value>
    public SourceState SourceState { get; set; }

    /// <summary>
    /// Gets the total items to process for inventory and analysis on the source.
    /// </summary>
    /// <value>The total processed.</value>
    public int Total => Inventoried + AnalysisYield;

    /// <summary>Gets or sets the source type.</summary>
    /// <value>The source type.</value>
    public SourceType Type { get; set; }

    /// <summary>Gets or sets the author of the source.</summary>
    public string Creator { get; set; } = string.Empty;

    /// <summary>Gets or sets the description.</summary>
    /// <value>The description.</value>
    public string Description { get; set; } = string.Empty;

    /// <summary>Gets or sets the input path.</summary>
    /// <value>The input path.</value>
    public string Input { get; set; } = string.Empty;

    /// <summary>Gets the inventory failure message (if any occurred).</summary>
    /// <value>The failure message.</value>
    public string InventoryFailureMessage { get; init; } = string.Empty;

    /// <summary>Gets or sets the label assigned to the source.</summary>
    /// <value>The label.</value>
    public string Label { get; set; } = string.Empty;

    /// <summary>Gets or sets the phone numbers for the UFDR source.</summary>
    /// <value>The phone numbers.</value>
    public string UfdrPhoneNumbers { get; set; } = string.Empty;

    /// <summary>Creates a new instance of the Source object. </summary>
    public static Source NewSource(string label, SourceType type, int custodianId, string input = "")
    {
        // Null or empty labels are rejected. A whitespace-only label passes this check.
        if (string.IsNullOrEmpty(label))
        {
            // The exception carries no parameter name, so callers only get the message text.
            throw new ArgumentException("A source must have a label assigned");
        }

        // source.label is limited to 255 characters
        if (label.Length > 255)
        {
            // A longer label is cut silently rather than rejected. For example, a 300-character
            // label keeps its first 255 characters.
            label = label[..255];
        }

        // Default the description to the input
        return new Source
        {
            Label = label,
            Type = type,
            Creator = Environment.UserName,
            InventoryCstdnId = custodianId,
            Input = input,
            Description = input
        };
    }

    /// <summary>
    /// Extracts the input path for a source given an input string.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <returns>string.</returns>
    public static string PathFromInput(string input)
    {
        // Only the first '?' matters, since everything from it onward is discarded. A null input
        // throws here.
        if (input.Contains("?"))
        {
            // "C:\data\?opt=1" becomes "C:\data". Trailing backslashes are trimmed only when a '?'
            // was present.
            return input[..input.IndexOf('?')].TrimEnd('\\');
        }

        // Without a '?' the input is returned unchanged, trailing backslashes included.
        return input;
    }

    /// <summary>Extracts the input path for a source given an input string.</summary>
    /// <returns>string.</returns>
    public string PathFromInput()
    {
        // Uses the current Input, which NewSource defaults to an empty string, giving an empty
        // result.
        return PathFromInput(Input);
    }
}
