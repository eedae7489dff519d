/*
 * Minimal per-item export input: inventory id, file name and its FileCat value.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{InventoryId}")]
public sealed class MailStoreExportData
{
    #region Properties

    public int FileCat { get; init; }

    public string Filename { get; init; }

    public int InventoryId { get; init; }
    #endregion Properties
}
