/*
 * Init-only row describing one exportable thing: its ids, hierarchy and category values, names and
 * paths, hash and duplicate flag.
 */
namespace IXVARO.EdaData.Exports;

using System.Diagnostics;

/// <summary>
/// Exportable entities (inventory/sourceitem/revitem).
/// </summary>
[DebuggerDisplay("{Id}, Source:{Source}")]
public sealed class Exportable
{
    #region Properties

    public string CompositeName { get; init; }

    public string CompositeUri { get; init; }

    public string EmailEntryID { get; init; }

    public int EmbedOffset { get; init; }

    public string ExportNumber { get; init; }

    public int FamilyPid { get; init; }

    public int FileCat { get; init; }

    public string Filename { get; init; }

    public string Hash { get; init; }

    public int Id { get; init; }

    /// <summary>
    /// IsDuplicate and Hash are carried together, but no logic here derives one from the other.
    /// </summary>
    public bool IsDuplicate { get; init; }

    public int Lvl { get; init; }

    public int MailStoreId { get; init; }

    public int Originator { get; init; }

    public int ParentCat { get; init; }

    public string Path { get; init; }

    public int Pid { get; init; }

    public int Source { get; init; }
    #endregion Properties
}
