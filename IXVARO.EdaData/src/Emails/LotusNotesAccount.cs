/*
 * Init-only account details for one inventory item: author, login name, name, protocol and server,
 * all as strings.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{InventoryId} {Author, nq}")]
public sealed class LotusNotesAccount
{
    #region Properties

    public string Author { get; init; }

    public int InventoryId { get; init; }

    public string LoginName { get; init; }

    public string Name { get; init; }

    public string Protocol { get; init; }

    public string Server { get; init; }
    #endregion Properties
}
