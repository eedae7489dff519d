/*
 * An init-only record holding an id, page count, end number, placeholder name and several nullable
 * short values.
 */
namespace DiscoveryPortal.Ixvaro.Document;

public sealed record FieldsNotInIxvaroDocument
{
	public string? EndDocNum { get; init; }
	/// <summary>
	/// Nullable shorts keep a missing value distinct from zero.
	/// </summary>
	public short? FtIndex { get; init; }
	public short? HiddenText { get; init; }
	public int Id { get; init; }
	public int PageCount { get; init; }
	public string? PlaceholderName { get; init; }
	public short? PsArcX { get; init; }
	public short? PsAttX { get; init; }
	public short? PsDigestX { get; init; }
	public short? PsEmbedX { get; init; }
	public short? PsMdX { get; init; }
	public short? PsNativeX { get; init; }
	public short? PsOleX { get; init; }
}
