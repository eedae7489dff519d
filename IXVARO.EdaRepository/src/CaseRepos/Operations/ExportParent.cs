/*
 * Immutable record of a parent's GUID, Id, ordinal and Pid, fixed at initialization.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaRepository.CaseRepos.Operations;

[DebuggerDisplay("{Id}, Ordinal:{Ordinal}, Pid:{Pid}")]
public sealed class ExportParent
{
    public Guid GUID { get; init; }
    public int Id { get; init; }
    public int Ordinal { get; init; }
    public int Pid { get; init; }
}
