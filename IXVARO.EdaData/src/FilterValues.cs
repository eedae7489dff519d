/*
 * Shared constants for filter type names and the date bounds filters accept, each bound also kept
 * as a yyyy-MM-dd string built once when the class initializes.
 */
namespace IXVARO.EdaData;

public static class FilterValues
{
    /// <summary>
    /// The FilterType names stored in FilterDefinitions; each equals the FilterName of its filter.
    /// </summary>
    public const string CustomFileHashFilter = "CustomFileHashFilter";
    public const string DateRangeFilter = "DateRangeFilter";
    public const string DuplicatesFilter = "DuplicatesFilter";
    public const string FileTypeFilter = "FileTypeFilter";
    public const string LanguageFilter = "LanguageFilter";
    public const string NistFilter = "NistFilter";
    public const string SenderDomainFilter = "SenderDomainFilter";

    /// <summary>
    /// The string forms keep only the date part, dropping the 23:59 time of the maximum.
    /// </summary>
    public static readonly DateTime MaximumAllowableDate = new DateTime(2079, 6, 6, 23, 59, 0);
    public static readonly string MaximumAllowableDateString = MaximumAllowableDate.ToString("yyyy-MM-dd");
    public static readonly DateTime MinimumAllowableDate = new DateTime(1900, 1, 1);
    public static readonly string MinimumAllowableDateString = MinimumAllowableDate.ToString("yyyy-MM-dd");
}
