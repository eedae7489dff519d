/*
 * Init-only record of a mail store item: its format, source, creation time, whether it is cached
 * and its cache path.
 */
namespace IXVARO.EdaData.Emails;

using System;
using System.Diagnostics;

[DebuggerDisplay("{InventoryId}")]
public sealed class MailStore
{
    #region Properties

    public string CachePath { get; init; }

    public DateTime Created { get; init; }

    public string Format { get; init; }

    public int InventoryId { get; init; }

    public bool IsCached { get; init; }

    public int SourceId { get; init; }
    #endregion Properties
}
