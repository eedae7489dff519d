/*
 * Init-only mail store container data with location, file name, category, type, level, and cache
 * and decryption flags. EntryId is the only member that stays settable after creation.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("ContainerId: {ContainerId}, Level: {Level}, FileCategory: {FileCategory}")]
public sealed class MailStoreData
{
    #region Properties

    public string CachePath { get; init; }

    public int ContainerId { get; init; }

    public string Directory { get; init; }

    public int FileCategory { get; init; }

    public string FileName { get; init; }

    public bool IsCached { get; init; }

    public bool IsDecrypted { get; init; }

    public int Level { get; init; }

    public int FileType { get; init; }

    public string EntryId { get; set; }

    #endregion Properties
}
