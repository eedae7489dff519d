/*
 * Pairs one inventory id with one language id.
 */
namespace IXVARO.EdaData.Inventory
{
    /// <summary>
    /// Record equality compares both ids.
    /// </summary>
    public sealed record InventoryItemLanguage (int InventoryID, int LanguageID);
}
