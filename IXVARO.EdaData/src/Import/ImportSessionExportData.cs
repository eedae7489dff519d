/*
 * Pairs an import session id and name with a source id, name, path and SourceType, all set only
 * through initializers.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Import;

[DebuggerDisplay("SessId: {ImportSessionId}, Name: {ImportSessionName}, SourceType: {Type}, SourceName: {SourceName}")]
public sealed class ImportSessionExportData
{
	public int ImportSessionId { get; init; }
	public string? ImportSessionName { get; init; }
	public int SourceId { get; init; }
	public string? SourceName { get; init; }
	public string? SourcePath { get; init; }
	public SourceType Type { get; init; }
}
