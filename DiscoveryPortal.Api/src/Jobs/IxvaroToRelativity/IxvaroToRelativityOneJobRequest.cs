/*
 * Describes a transfer from an Ixvaro case into a Relativity One workspace and maps it to the job
 * configuration, wrapping raw identifiers in typed ids and delegating the nested configuration and
 * field mappings to their own conversions. The optional IxvaroRelativityConfiguration drives three
 * outputs at once: the export id from its selected tag name, the Relativity configuration and the
 * export definition. ToString builds an indented text summary of the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Api;
using IxvaroToRelativityOneConfiguration = DiscoveryPortal.Jobs.IxvaroToRelativityOne.IxvaroToRelativityOneConfiguration;
namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

/// <summary>
/// Request body for a Ixvaro case to Relativity One transfer; ToApi maps it to the job configuration
/// and ToString gives a multi-line summary.
/// </summary>
public sealed record IxvaroToRelativityOneJobRequest
{
	public Guid IxvaroCaseId
	{
		get;
		init;
	}

	public IxvaroRelativityOneConfiguration? IxvaroRelativityConfiguration
	{
		get;
		init;
	}

	public IReadOnlyCollection<FieldIdMapping<string, int>> MappedFields
	{
		get;
		init;
	} = new List<FieldIdMapping<string, int>>();

	public string RelativityFolder
	{
		get;
		init;
	}

	public int RelativityWorkspaceId
	{
		get;
		init;
	}

	/// <summary>
	/// exportJob only reaches ToIxvaroExportApi; with no configuration, GetExportId receives an
	/// empty string and both RelativityConfiguration and IxvaroExportDefinition stay null.
	/// </summary>
	public IxvaroToRelativityOneConfiguration ToApi(bool exportJob = false)
	{
		return new IxvaroToRelativityOneConfiguration
		{
			IxvaroCaseId = (IxvaroCaseId)this.IxvaroCaseId,
			IxvaroExportId = IxvaroApi.GetExportId(this.IxvaroRelativityConfiguration?.SelectedTagName ?? string.Empty),
			MappedFields = this.MappedFields.ToIxvaroApi(),
			RelativityConfiguration = this.IxvaroRelativityConfiguration?.ToRelConfigApi(),
			RelativityFolder = this.RelativityFolder,
			RelativityWorkspaceId = (RelativityWorkspaceId)this.RelativityWorkspaceId,
			IxvaroExportDefinition = this.IxvaroRelativityConfiguration?.ToIxvaroExportApi((IxvaroCaseId)this.IxvaroCaseId, exportJob)
		};
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("IxvaroToRelativityJobRequest:");
		stringBuilder.AppendLine("\tIxvaroCaseId: {" + this.IxvaroCaseId.ToString() + "}");
		// Re-indents each non-empty line of the configuration's own summary by one tab; a null
		// configuration contributes no lines.
		string[] configurationLines = (this.IxvaroRelativityConfiguration?.ToString() ?? string.Empty).Split(new string[1] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < configurationLines.Length; i++)
		{
			stringBuilder.AppendLine("\t" + configurationLines[i]);
		}
		stringBuilder.Append("\tMappedFields:");
		if (this.MappedFields?.Any() == true)
		{
			stringBuilder.AppendLine();
			foreach (FieldIdMapping<string, int> mappedField in this.MappedFields)
			{
				stringBuilder.AppendLine($"\t\tSource: '{mappedField.Source}'; Target: {mappedField.Target}");
			}
		}
		else
		{
			stringBuilder.AppendLine(" <none>");
		}
		stringBuilder.AppendLine("\tRelativityFolder: '" + this.RelativityFolder + "'");
		stringBuilder.AppendLine($"\tRelativityWorkspaceId: {this.RelativityWorkspaceId}");
		return stringBuilder.ToString();
	}
}
