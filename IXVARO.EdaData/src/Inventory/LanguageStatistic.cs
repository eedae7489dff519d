/*
 * Value-equal positional record pairing a language id with its item count.
 */
namespace IXVARO.EdaData.Inventory;

public sealed record LanguageStatistic(int LanguageID, int ItemCount);
