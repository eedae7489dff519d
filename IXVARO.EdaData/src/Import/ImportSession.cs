/*
 * Records one import session; Creator defaults to the OS user name read when the object is
 * constructed.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Import;

[DebuggerDisplay("{Id}, {Label, nq}")]
public sealed class ImportSession
{
	public DateTime Created { get; init; }
	public string Creator { get; init; } = Environment.UserName;
	public string Description { get; init; } = String.Empty;
	public int Id { get; init; }
	public string Label { get; init; } = String.Empty;
}
