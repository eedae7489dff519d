/*
 * Holds the choices for copying an Ixvaro case into a Relativity workspace. ToApi turns them into
 * the jobs-layer configuration, casting raw ids to typed ids and deriving the export id from the
 * selected tag name. ToString renders a tab-indented multi-line summary.
 */
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using API = DiscoveryPortal.Jobs.IxvaroToRelativity;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity
{
	public sealed record IxvaroToRelativityJobRequest
	{
		public Guid IxvaroCaseId { get; init; }
		public API.IxvaroRelativityConfiguration? IxvaroRelativityConfiguration { get; init; }
		/// <summary>
		/// Starts as an empty list unless an initializer replaces it; ToApi passes it on with the
		/// null-forgiving operator.
		/// </summary>
		public IReadOnlyCollection<FieldIdMapping<string, int>>? MappedFields { get; init; } = new List<FieldIdMapping<string, int>>();
		public string RelativityFolder { get; init; }
		public int RelativityWorkspaceId { get; init; }

		public API.IxvaroToRelativityConfiguration ToApi(bool exportJob = false)
		{
			// With no configuration, the export id comes from an empty tag name and both nested
			// configurations stay null; exportJob reaches only the export definition.
			return new API.IxvaroToRelativityConfiguration
			{
				IxvaroCaseId = (IxvaroCaseId)IxvaroCaseId,
				IxvaroExportId = IxvaroApi.GetExportId(IxvaroRelativityConfiguration?.SelectedTagName ?? string.Empty),
				MappedFields = MappedFields!.ToIxvaroApi(),
				RelativityConfiguration = IxvaroRelativityConfiguration?.ToRelConfigApi(),
				RelativityFolder = RelativityFolder,
				RelativityWorkspaceId = (RelativityWorkspaceId)RelativityWorkspaceId,
				IxvaroExportDefinition = IxvaroRelativityConfiguration?.ToIxvaroExportApi((IxvaroCaseId)IxvaroCaseId, exportJob)
			};
		}

		public override string ToString()
		{
			// Get the string value of each property in this type.
			var builder = new StringBuilder();
			builder.AppendLine(nameof(IxvaroToRelativityJobRequest) + ":");
			// The tripled braces print literal braces around the Guid.
			builder.AppendLine($"\t{nameof(IxvaroCaseId)}: {{{IxvaroCaseId.ToString()}}}");
			// Lines of the nested configuration's text are re-indented one tab, dropping empty
			// ones; a null configuration adds nothing.
			foreach (string line in (IxvaroRelativityConfiguration?.ToString() ?? string.Empty).Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries))
				builder.AppendLine($"\t{line}");
			builder.Append($"\t{nameof(MappedFields)}:");
			if (MappedFields?.Any() == true)
			{
				builder.AppendLine();
				foreach (FieldIdMapping<string, int> mappedField in MappedFields)
					builder.AppendLine($"\t\tSource: '{mappedField.Source}'; Target: {mappedField.Target}");
			}
			else
				builder.AppendLine(" <none>");
			builder.AppendLine($"\t{nameof(RelativityFolder)}: '{RelativityFolder}'");
			builder.AppendLine($"\t{nameof(RelativityWorkspaceId)}: {RelativityWorkspaceId}");
			return builder.ToString();
		}
	}
}
