/*
 * Describes one item to be hashed: its identifiers, position fields, category, size and file name.
 * Md5Hash and Sha1Hash are its only settable members, so they can be written after creation.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{Id} Lvl:{Lvl}")]
public sealed class HashItem
{
    #region Properties

    public int CustodianId { get; init; }

    public int EmbedOffset { get; init; }

    public int FileCat { get; init; }

    public string Filename { get; init; }

    public int Id { get; init; }

    public bool? IsCompoundChild { get; init; }

    public bool? IsEmailDescendant { get; init; }

    public int Lvl { get; init; }

    public string Md5Hash { get; set; }

    public int Originator { get; init; }

    public int Pid { get; init; }

    public string Sha1Hash { get; set; }

    public long Size { get; init; }

    public int SourceId { get; init; }

    #endregion Properties
}
