using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity;

/// <summary>
/// This class contains configuration data used for the processing of Ixvaro documents to move them to Relativity
/// </summary>
public class IxvaroRelativityConfiguration
{
	public RelativityEnums.RelativityErrorRecoveryModeEnum ErrorRecoveryMode { get; set; }

	public bool IncludeRecordsWithoutAFile { get; set; }

	public string IncludeRecordTag { get; set; }

	public RelativityEnums.RelativityNativeFileCopyModeEnum NativeFileMode { get; set; }

	public RelativityEnums.RelativityOverwriteModeEnum OverwriteMode { get; set; }

	public string Name;

	public RelativityDocumentsOptions RelativityDocumentsOptions { get; set; }

	public string SelectedTagName { get; init; }

	public IReadOnlyCollection<TextPriority> TextPriorities { get; init; }

	/// <summary>
	/// Each call creates a new, uniquely named folder under the system temp path and returns its
	/// full path.
	/// </summary>
	private string CreateTempIxvaroExportFolder()
	{
		string text = Guid.NewGuid().ToString();
		return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "IxvaroExport-" + text)).FullName;
	}

	/// <summary>
	/// Turns this configuration into a IxvaroExportDefinition that can be used to call Ixvaro functions.
	/// </summary>
	/// <param name="caseId">The Ixvaro case the export belongs to.</param>
	/// <param name="exportJob">When true, the export goes to a new temporary folder; otherwise the export path is left empty.</param>
	public IxvaroExportDefinition ToIxvaroExportApi(IxvaroCaseId caseId, bool exportJob = false)
	{
		IxvaroExportDefinition ixvaroExportDefinition = new IxvaroExportDefinition
		{
			SelectedTagName = SelectedTagName,
			CaseId = caseId,
			// Images are always requested as multipage TIFF. IncludeImages only decides whether
			// they are exported.
			ImagesOutputFormat = ImagesOutputFormat.Tiff,
			// RelativityDocumentsOptions must be set before this is called.
			IncludeFullText = RelativityDocumentsOptions.IncludeFullText,
			IncludeImages = RelativityDocumentsOptions.IncludeImages,
			IncludeNatives = RelativityDocumentsOptions.IncludeNatives,
			IncludeRecordsForTaggedDocumentsTag = IncludeRecordTag,
			// Every call with exportJob true creates another temporary folder.
			ExportPath = (exportJob ? CreateTempIxvaroExportFolder() : ""),
			Name = Name,
			IncludeRecordsWithoutAFile = IncludeRecordsWithoutAFile,
			TextPriorities = TextPriorities
		};
		return ixvaroExportDefinition;
	}

	/// <summary>
	/// Only the three mode settings are carried into the job configuration.
	/// </summary>
	public RelativityJobConfiguration ToRelConfigApi()
	{
		RelativityJobConfiguration relativityJobConfiguration = new RelativityJobConfiguration
		{
			ErrorRecoveryMode = ErrorRecoveryMode,
			NativeFileMode = NativeFileMode,
			OverwriteMode = OverwriteMode
		};
		return relativityJobConfiguration;
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("IxvaroRelativityConfiguration");
		stringBuilder.AppendLine("\tName: '" + Name + "'");
		stringBuilder.AppendLine($"\tErrorRecoveryMode: {ErrorRecoveryMode}");
		stringBuilder.AppendLine($"\tIncludeRecordsWithoutAFile: {IncludeRecordsWithoutAFile}");
		stringBuilder.AppendLine("\tIncludeRecordTag: '" + IncludeRecordTag + "'");
		stringBuilder.AppendLine($"\tNativeFileMode: {NativeFileMode}");
		stringBuilder.AppendLine($"\tOverwriteMode: {OverwriteMode}");
		// RelativityDocumentsOptions must be non-null here too.
		stringBuilder.AppendLine("\tRelativityDocumentOptions:");
		stringBuilder.AppendLine($"\t\tIncludeFullText: {RelativityDocumentsOptions.IncludeFullText}");
		stringBuilder.AppendLine($"\t\tIncludeImages: {RelativityDocumentsOptions.IncludeImages}");
		stringBuilder.AppendLine($"\t\tIncludeNatives: {RelativityDocumentsOptions.IncludeNatives}");
		stringBuilder.AppendLine("\tSelectedTagName: '" + SelectedTagName + "'");
		stringBuilder.Append("\tTextPriorities:");
		if (TextPriorities?.Any() ?? false)
		{
			stringBuilder.AppendLine();
			foreach (TextPriority textPriority in TextPriorities)
			{
				stringBuilder.AppendLine($"\t\t{textPriority}");
			}
		}
		else
		{
			stringBuilder.AppendLine(" <none>");
		}
		return stringBuilder.ToString();
	}
}
