/*
 * Holds one named case value and its change time; the debugger shows at most the value's first 15
 * characters.
 */
using System.Diagnostics;

namespace IXVARO.EdaData;

[DebuggerDisplay("{Name, nq}, {ValueDisplay, nq}")]
public sealed class CaseProperty
{
    public string Name { get; init; }

    private string ValueDisplay => Value.Length <= 15 ? Value : Value.Substring(0, 15);

    public DateTime LastMod { get; init; } = DateTime.UtcNow;

    public string Value { get; init; } = string.Empty;
}
