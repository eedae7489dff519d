namespace CallaRo.Interfaces.Options.Policies;

using System.Collections.Generic;

/// <summary>
/// Represents a file reference.
/// </summary>
public interface IFileReference
{
    /// <summary>
    /// Gets a read-only dictionary of system properties available for the entry.
    /// </summary>
    IReadOnlyDictionary<string, object> SystemProperties { get; }

    /// <summary>
    /// Gets the absolute path of an entry/file.
    /// </summary>
    string AbsolutePath { get; }
}
