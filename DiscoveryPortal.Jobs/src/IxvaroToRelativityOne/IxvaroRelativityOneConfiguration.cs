using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static DiscoveryPortal.Domain.Relativity.RelativityEnums;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.IxvaroToRelativityOne;

/// <summary>
/// User-provided settings for a Ixvaro to RelativityOne transfer, split by the methods below into a
/// Ixvaro export part and a Relativity import part.
/// </summary>
public class IxvaroRelativityOneConfiguration
{
	public string Name;
	public RelativityErrorRecoveryModeEnum ErrorRecoveryMode { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether we should include records who's file wasn't copied for some reason.
	/// </summary>
	/// <value>
	/// <c>true</c> to include; otherwise, <c>false</c>.
	/// </value>
	public bool IncludeRecordsWithoutAFile { get; set; }

	/// <summary>
	/// Gets or sets the search results we should include.
	/// </summary>
	/// <value>
	/// The include record tag.
	/// </value>
	public string IncludeRecordTag { get; set; }

	/// <summary>
	/// Gets or sets a value indicating the file copy mode.
	/// </summary>
	/// <value>
	/// The native file mode.
	/// </value>
	public RelativityNativeFileCopyModeEnum NativeFileMode { get; set; }

	/// <summary>
	/// Gets or sets the overwrite mode.
	/// </summary>
	/// <value>
	/// The overwrite mode.
	/// </value>
	public RelativityOverwriteModeEnum OverwriteMode { get; set; }

	/// <summary>
	/// Must be set before ToIxvaroExportApi or ToString is called; both read its members without a
	/// null check and throw if it is null.
	/// </summary>
	public RelativityOneDocumentsOptions RelativityDocumentsOptions { get; set; }

	public string SelectedTagName { get; init; }

	public bool KeepOriginalFolderStructure { get; init; }

	/// <summary>
	/// Defines the text priorities to look for when exporting.
	/// </summary>
	public IReadOnlyCollection<TextPriority> TextPriorities { get; init; }

	/// <summary>
	/// Each call makes a new folder under the system temp path, named with a fresh GUID, such as
	/// "IxvaroExport-&lt;guid&gt;"; nothing here deletes it.
	/// </summary>
	private string CreateTempIxvaroExportFolder()
	{
		var newTempIxvaroExportFolderName = Guid.NewGuid().ToString();
		var newTempIxvaroExportFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"IxvaroExport-{newTempIxvaroExportFolderName}");
		// CreateDirectory returns the existing folder if the name is already taken, and FullName
		// gives the absolute path used as the export path.
		return System.IO.Directory.CreateDirectory(newTempIxvaroExportFolder).FullName;
	}

	/// <summary>
	/// Convert the user provided configuration into an API defined IxvaroExport definition. 
	/// </summary>
	/// <param name="caseId">The loaded Ixvaro case id.</param>
	/// <param name="exportJob">is being executed on a job.</param>
	/// <returns>A fully configured IxvaroExport definition.</returns>
	public IxvaroExportDefinition ToIxvaroExportApi(IxvaroCaseId caseId, bool exportJob = false)
	{ 
		// A temp folder is created only for an export job; otherwise ExportPath is empty, so
		// building a definition for other uses touches no disk.
		return new IxvaroExportDefinition
		{
			SelectedTagName = SelectedTagName,
			CaseId = caseId,

			// NIST is not among the export's image formats, so the default format is requested
			ImagesOutputFormat = ImagesOutputFormat.Default,

            #region Copy Options
            IncludeFullText = this.RelativityDocumentsOptions.IncludeFullText,
            IncludeImages = this.RelativityDocumentsOptions.IncludeImages,
            IncludeNatives = this.RelativityDocumentsOptions.IncludeNatives,
            IncludeRecordsForTaggedDocumentsTag = this.IncludeRecordTag,
			ExportPath = exportJob ? CreateTempIxvaroExportFolder() : string.Empty,
			Name = this.Name,
			#endregion

			#region Transfer Options
			IncludeRecordsWithoutAFile = IncludeRecordsWithoutAFile,
			TextPriorities = TextPriorities,
			KeepOriginalFolderStructure = KeepOriginalFolderStructure
			#endregion
		};
	}

	/// <summary>Converts this transfer configuration to a <see cref="RelativityJobConfiguration" /> (error recovery mode, native file copy mode, overwrite mode only).</summary>
	public RelativityJobConfiguration ToRelConfigApi()
	{
		// Only these three settings go to the Relativity side; everything else here feeds the Ixvaro
		// export definition.
		return new RelativityJobConfiguration
		{
			ErrorRecoveryMode = this.ErrorRecoveryMode,
			NativeFileMode = this.NativeFileMode,
			OverwriteMode = this.OverwriteMode
		};
	}

	/// <summary>Gets the string.</summary>
	/// <returns>A <see cref="string" /> that represents this instance.</returns>
	public override string ToString()
	{
		var configuration = new StringBuilder();
		configuration.AppendLine("IxvaroRelativityConfiguration");
		configuration.AppendLine($"\tName: '{Name}'");
		configuration.AppendLine($"\tErrorRecoveryMode: {this.ErrorRecoveryMode}");
		configuration.AppendLine($"\tIncludeRecordsWithoutAFile: {IncludeRecordsWithoutAFile}");
		configuration.AppendLine($"\tIncludeRecordTag: '{IncludeRecordTag}'");
		configuration.AppendLine($"\tNativeFileMode: {this.NativeFileMode}");
		configuration.AppendLine($"\tOverwriteMode: {this.OverwriteMode}");
		configuration.AppendLine("\tRelativityDocumentOptions:");
		configuration.AppendLine($"\t\tIncludeFullText: {this.RelativityDocumentsOptions.IncludeFullText}");
		configuration.AppendLine($"\t\tIncludeImages: {this.RelativityDocumentsOptions.IncludeImages}");
		configuration.AppendLine($"\t\tIncludeNatives: {this.RelativityDocumentsOptions.IncludeNatives}");
		configuration.AppendLine($"\tSelectedTagName: '{SelectedTagName}'");
		configuration.Append("\tTextPriorities:");
		// TextPriorities may be null here and is then printed as none, unlike
		// RelativityDocumentsOptions, which is assumed set.
		if (this.TextPriorities?.Any() == true)
		{
			configuration.AppendLine();
			foreach (var textPriority in this.TextPriorities)
			{
				configuration.AppendLine($"\t\t{textPriority}");
			}
		}
		else
		{
			configuration.AppendLine(" <none>");
		}

		return configuration.ToString();
	}
}
