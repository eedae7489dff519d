/*
 * Request record for exporting a field-mapping template for download, carrying the case id,
 * configuration, string-to-int mappings and workspace id, with ToString rendering them as a
 * tab-indented log block.
 */
using System.Text;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

public sealed record ExportTemplateToDownloadRequestRelOne
{
    public Guid IxvaroCaseId { get; init; }

    public IxvaroRelativityOneConfiguration IxvaroRelativityConfiguration { get; init; }

    /// <summary>
    /// Unlike the other properties this one has a setter, so the mappings can be replaced after the
    /// record is built.
    /// </summary>
    public IReadOnlyCollection<FieldIdMapping<string, int>> MappedFields { get; set; }

    public int RelativityWorkspaceId { get; init; }

    /// <summary>
    /// Same layout as the create request but without File; a null IxvaroRelativityConfiguration
    /// throws.
    /// </summary>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("ExportTemplateToDownloadRequest:");
        stringBuilder.AppendLine($"\tIxvaroCaseId: {{{IxvaroCaseId}}}");

        // Re-indents every line of the configuration's dump by one tab and skips empty lines.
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
