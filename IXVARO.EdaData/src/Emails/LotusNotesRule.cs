/*
 * Init-only rule record for an inventory item, with conditions, actions and exceptions as text and
 * IsEnabled held as a string rather than a bool.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{InventoryId}")]
public sealed class LotusNotesRule
{
    #region Properties

    public string Actions { get; init; }

    public string Conditions { get; init; }

    public string Exceptions { get; init; }

    public int InventoryId { get; init; }
    public string IsEnabled { get; init; }
    #endregion Properties
}
