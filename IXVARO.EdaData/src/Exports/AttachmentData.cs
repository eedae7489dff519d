/*
 * Holds a family PID with three attachment key strings, which default to empty rather than null.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Exports;

[DebuggerDisplay("Family PID: {FamilyPid}")]
public sealed class AttachmentData
{
	public int FamilyPid { get; init; }
	public string AttachKeyList { get; init; } = string.Empty;
	public string AttachKeyParent { get; init; } = string.Empty;
	public string AttachKeyRange { get; init; } = string.Empty;
}
