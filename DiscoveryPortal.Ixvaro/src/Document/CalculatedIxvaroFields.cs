/*
 * Holds attachment, Bates, folder range and parent values in an init-only record, and renders them
 * as a multi-line text listing for logs or debugging.
 */
namespace DiscoveryPortal.Ixvaro.Document;

public sealed record CalculatedIxvaroFields
{
	public string? Attachmt { get; init; }
	public string? AttachmentRange { get; init; }
	public string? BatesRange { get; init; }
	public string? BegAttach { get; init; }
	public string? EndAttach { get; init; }
	public string? FolderRange { get; init; }
	public int NumAttach { get; init; }
	public int ParentDocId { get; init; }
	public string? ParentId { get; init; }

	/// <summary>
	/// Replaces the record's generated ToString: it writes the type name, then one tab-indented
	/// line per property in a fixed order that differs from declaration order. String values are
	/// wrapped in single quotes, so a null or empty value shows as ''.
	/// </summary>
	public override string ToString()
	{
		var builder = new System.Text.StringBuilder();
		builder.AppendLine(nameof(CalculatedIxvaroFields));
		builder.AppendLine($"\t{nameof(Attachmt)}: '{this.Attachmt}'");
		builder.AppendLine($"\t{nameof(AttachmentRange)}: '{this.AttachmentRange}'");
		// Integer values are printed without quotes, so a zero shows as 0.
		builder.AppendLine($"\t{nameof(NumAttach)}: {this.NumAttach}");
		builder.AppendLine($"\t{nameof(BegAttach)}: '{this.BegAttach}'");
		builder.AppendLine($"\t{nameof(EndAttach)}: '{this.EndAttach}'");
		builder.AppendLine($"\t{nameof(BatesRange)}: '{this.BatesRange}'");
		builder.AppendLine($"\t{nameof(FolderRange)}: '{this.FolderRange}'");
		builder.AppendLine($"\t{nameof(ParentDocId)}: {this.ParentDocId}");
		builder.AppendLine($"\t{nameof(ParentId)}: '{this.ParentId}'");
		return builder.ToString();
	}
}
