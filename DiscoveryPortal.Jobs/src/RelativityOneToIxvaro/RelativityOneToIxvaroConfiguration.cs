using System.Text;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.RelativityOneToIxvaro;

/// <summary>
///     Contains configuration setting that is nessesary for <see cref="RelativityOneToIxvaroJob" /> to run.
/// </summary>
public sealed record RelativityOneToIxvaroConfiguration : JobConfiguration, IRelativityOneSourceJobConfiguration
{
    public RelativityOneToIxvaroConfiguration()
    {
        // Default of 1000 documents per Relativity batch; callers override it with an init setter.
        RelativityDocumentBatchSize = 1000;
    }

    /// <summary>
    /// Copy constructor used by record "with" expressions. A new property must be copied here too,
    /// or clones silently lose its value.
    /// </summary>
    private RelativityOneToIxvaroConfiguration(RelativityOneToIxvaroConfiguration original) : base(original)
    {
        CaseFullPath = original.CaseFullPath;
        CreateNewCase = original.CreateNewCase;
        DocumentCount = original.DocumentCount;
        FolderStructure = original.FolderStructure;
        IxvaroCaseId = original.IxvaroCaseId;
        IxvaroCaseName = original.IxvaroCaseName;
        RelativityDocumentBatchSize = original.RelativityDocumentBatchSize;
        RelativitySearchId = original.RelativitySearchId;
        RelativityWorkspaceId = original.RelativityWorkspaceId;
        SearchUrl = original.SearchUrl;
        WorkspaceName = original.WorkspaceName;
        SearchName = original.SearchName;
    }

    /// <summary>
    ///     Gets the Case Full Path.
    /// </summary>
    public string CaseFullPath { get; init; }

    /// <summary>
    ///     Gets a value indicating whether to create a new case
    /// </summary>
    public bool CreateNewCase { get; init; }

    /// <summary>
    ///     Gets the number of documents to transfer.
    /// </summary>
    public int DocumentCount { get; init; }

    /// <summary>
    ///     Gets the Folder Structure of the case.
    /// </summary>
    public string FolderStructure { get; init; }

    /// <summary>
    ///     Gets the Unique Identifier of the case.
    /// </summary>
    public IxvaroCaseId IxvaroCaseId { get; init; }

    /// <summary>
    ///     Gets the Name of the case.
    /// </summary>
    public string IxvaroCaseName { get; init; }

    /// <summary>
    ///     Gets the document batch size using when downloading from Relativity.
    /// </summary>
    public int RelativityDocumentBatchSize { get; init; }

    /// <summary>
    ///     Gets the Relativity One search id
    /// </summary>
    public int RelativitySearchId { get; init; }

    /// <summary>
    ///     Gets the workspace id of the Relativity workspace.
    /// </summary>
    public int RelativityWorkspaceId { get; init; }

    /// <summary>
    /// Also passed to the IXVARO writer as the tag name for imported documents.
    /// </summary>
    public string SearchName { get; init; }

    /// <summary>
    ///     The URL to the Relativity One API
    /// </summary>
    public string SearchUrl { get; init; }

    /// <summary>
    ///     Gets the name of the workspace.
    /// </summary>
    public string WorkspaceName { get; init; }

    /// <summary>
    ///     Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendLine(nameof(RelativityOneToIxvaroConfiguration) + ":");
        builder.AppendLine("\tCaseFullPath: '" + CaseFullPath + "'");
        builder.AppendLine($"\tCreateNewCase: {CreateNewCase}");
        builder.AppendLine($"\tDocumentCount: {DocumentCount}");
        builder.AppendLine("\tFolderStructure: '" + FolderStructure + "'");
        builder.AppendLine("\tIxvaroCaseId: {" + IxvaroCaseId + "}");
        builder.AppendLine("\tIxvaroCaseName: '" + IxvaroCaseName + "'");
        builder.AppendLine($"\tRelativityDocumentBatchSize: {RelativityDocumentBatchSize}");
        builder.AppendLine($"\tRelativitySearchId: {RelativitySearchId}");
        builder.AppendLine($"\tRelativityWorkspaceId: {RelativityWorkspaceId}");
        builder.AppendLine("\tSearchUrl: '" + SearchUrl + "'");
        builder.AppendLine("\tWorkspaceName: '" + WorkspaceName + "'");
        return builder.ToString();
    }

    /// <summary>
    /// Replaces the compiler-generated member list so the record's default ToString and the base
    /// members stay consistent. Returns true because members were always appended; the base result
    /// decides whether a separator is needed first.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("CaseFullPath = ");
        builder.Append(CaseFullPath);
        builder.Append(", CreateNewCase = ");
        builder.Append(CreateNewCase);
        builder.Append(", DocumentCount = ");
        builder.Append(DocumentCount);
        builder.Append(", FolderStructure = ");
        builder.Append(FolderStructure);
        builder.Append(", IxvaroCaseId = ");
        builder.Append(IxvaroCaseId);
        builder.Append(", IxvaroCaseName = ");
        builder.Append(IxvaroCaseName);
        builder.Append(", RelativityDocumentBatchSize = ");
        builder.Append(RelativityDocumentBatchSize);
        builder.Append(", RelativitySearchId = ");
        builder.Append(RelativitySearchId);
        builder.Append(", RelativityWorkspaceId = ");
        builder.Append(RelativityWorkspaceId);
        builder.Append(", SearchUrl = ");
        builder.Append(SearchUrl);
        builder.Append(", WorkspaceName = ");
        builder.Append(WorkspaceName);
        builder.Append(", SearchName = ");
        builder.Append(SearchName);
        return true;
    }
}
