using System.Collections.Generic;
using System.Linq;
using System.Text;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Ixvaro;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.IxvaroToRelativityOne;

/// <summary>
/// Job settings for a Ixvaro to RelativityOne transfer; as a record, equality and with-copies cover
/// every property shown.
/// </summary>
public sealed record IxvaroToRelativityOneConfiguration : JobConfiguration, IIxvaroSourceJobConfiguration
{
	/// <summary>Gets the Ixvaro case identifier to export documents from.</summary>
	public IxvaroCaseId IxvaroCaseId { get; init; }

	/// <summary>Gets the number of records per batch; defaults to 1000.</summary>
	public int IxvaroDocumentBatchSize { get; init; } = 1000;

	/// <summary>Gets the export definition (export path, included content, tag filtering and text priorities).</summary>
	public IxvaroExportDefinition IxvaroExportDefinition { get; init; }

	/// <summary>Gets the Ixvaro export identifier for this job.</summary>
	public IxvaroExportId IxvaroExportId { get; init; }

	/// <summary>Gets the Ixvaro export settings for this job.</summary>
	public IxvaroExportJobConfiguration IxvaroExportJobConfiguration { get; init; }

	/// <summary>Gets or sets the Ixvaro-to-Relativity field mappings; each pairs a Ixvaro source field with a Relativity target field.</summary>
	public IReadOnlyCollection<IxvaroToRelativityFieldMapping> MappedFields { get; set; }

	/// <summary>Gets the Relativity-side configuration (error recovery mode, native file copy mode, overwrite mode).</summary>
	public RelativityJobConfiguration RelativityConfiguration { get; init; }

	/// <summary>Gets the Relativity folder path where documents are placed.</summary>
	public string RelativityFolder { get; init; }

	/// <summary>Gets the Relativity workspace identifier where documents are imported.</summary>
	public RelativityWorkspaceId RelativityWorkspaceId { get; init; }

	/// <summary>Returns a string representation of the Ixvaro-to-RelativityOne configuration, including all scalar fields, export definition details, and all mapped field pairs.</summary>
	/// <returns>A <see cref="string" /> that represents this instance.</returns>
	public override string ToString()
	{
		var configuration = new StringBuilder();
		configuration.AppendLine("IxvaroToRelativityConfiguration");
		
		// The doubled braces print literal braces around the case id, for example "{42}".
		configuration.AppendLine($"\tIxvaroCaseId: {{{IxvaroCaseId}}}");
		
		configuration.AppendLine($"\tIxvaroDocumentBatchSize: {IxvaroDocumentBatchSize}");

		configuration.AppendLine("\tExport Definition:");
		// IxvaroExportDefinition and RelativityConfiguration are dereferenced without checks, so
		// ToString throws if either is unset.
		configuration.AppendLine($"\t\tExportPath: '{IxvaroExportDefinition.ExportPath}'");
		configuration.AppendLine($"\t\tIncludeFullText: {IxvaroExportDefinition.IncludeFullText}");
		configuration.AppendLine($"\t\tIncludeImages: {IxvaroExportDefinition.IncludeImages}");
		configuration.AppendLine($"\t\tIncludeNatives: {IxvaroExportDefinition.IncludeNatives}");
		configuration.AppendLine($"\t\tIncludeRecordsForTaggedDocumentsTag: {IxvaroExportDefinition.IncludeRecordsForTaggedDocumentsTag}");
		configuration.AppendLine($"\t\tIncludeRecordsWithoutAFile: {IxvaroExportDefinition.IncludeRecordsWithoutAFile}");
		configuration.AppendLine($"\t\tName: '{IxvaroExportDefinition.Name}'");
		configuration.AppendLine($"\t\tSelectedTagName: '{IxvaroExportDefinition.SelectedTagName}'");
		configuration.Append("\t\tTextPriorities:");
		// As in the other configuration, a null TextPriorities
		// collection prints as none.
		if (IxvaroExportDefinition.TextPriorities?.Any() == true)
		{
			configuration.AppendLine();
			foreach (var textPriority in IxvaroExportDefinition.TextPriorities)
			{
				configuration.AppendLine($"\t\t\t{textPriority}");
			}
		}
		else
		{
			configuration.AppendLine(" <NONE>");
		}

		configuration.Append("\tMappedFields:");
		// MappedFields must not be null, and each mapping must have a Source and Target set, or
		// this loop throws.
		if (MappedFields.Any())
		{
			configuration.AppendLine();
			foreach (var field in MappedFields)
			{
				configuration.AppendLine($"\t\tSource - Id: '{field.Source.Id}', Name: '{field.Source.Name}'; Target - Id: '{field.Target.Id}', Name: '{field.Target.Name}'");
			}
		}
		else
		{
			configuration.AppendLine(" <NONE>");
		}
		
		configuration.AppendLine("\tRelativityConfiguration:");
		configuration.AppendLine($"\t\tErrorRecoverMode: {RelativityConfiguration.ErrorRecoveryMode}");
		configuration.AppendLine($"\t\tNativeFileMode: {RelativityConfiguration.NativeFileMode}");
		configuration.AppendLine($"\t\tOverwriteMode: {RelativityConfiguration.OverwriteMode}");
		configuration.AppendLine($"\tRelativityFolder: '{RelativityFolder}'");
		configuration.AppendLine($"\tRelativityWorkspaceId: {RelativityWorkspaceId}");

		return configuration.ToString();
	}
}
