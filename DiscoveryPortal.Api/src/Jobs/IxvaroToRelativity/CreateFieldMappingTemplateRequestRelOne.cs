/*
 * Holds a file value, case id, configuration, string-to-int field mappings and workspace id as one
 * request record, and its ToString turns them into a tab-indented block with the configuration's
 * own lines nested inside.
 */
using System.Text;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

public sealed record CreateFieldMappingTemplateRequestRelOne
{
    public string File { get; init; }

    public Guid IxvaroCaseId { get; init; }

    public IxvaroRelativityOneConfiguration IxvaroRelativityConfiguration { get; init; }

    public IReadOnlyCollection<FieldIdMapping<string, int>> MappedFields { get; set; }

    public int RelativityWorkspaceId { get; init; }

    /// <summary>
    /// Builds a multi-line log dump; a null IxvaroRelativityConfiguration throws here, while a null
    /// MappedFields is tolerated.
    /// </summary>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("CreateFieldMappingTemplateRequest:");
        stringBuilder.AppendLine($"\tFile: '{File}'");
        // The tripled braces print literal braces, so the id appears wrapped as {id}.
        stringBuilder.AppendLine($"\tIxvaroCaseId: {{{IxvaroCaseId}}}");

        // Each line of the configuration's own dump gets one more tab, and RemoveEmptyEntries
        // drops blank lines.
        foreach (var property in IxvaroRelativityConfiguration.ToString()
                     .Split([Environment.NewLine], StringSplitOptions.RemoveEmptyEntries))
        {
            stringBuilder.AppendLine($"\t{property}");
        }

        stringBuilder.Append("\tMappedFields:");
        if (MappedFields?.Any() ?? false)
        {
            stringBuilder.AppendLine();
            foreach (var mappedField in MappedFields)
            {
                stringBuilder.AppendLine($"\t\tSource: '{mappedField.Source}'; Target: {mappedField.Target}");
            }
        }
        else
        {
            stringBuilder.AppendLine(" <none>");
        }

        stringBuilder.AppendLine($"\tRelativityWorkspaceId: {RelativityWorkspaceId}");

        return stringBuilder.ToString();
    }
}
