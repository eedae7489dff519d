/*
 * Kinds of document source a selection can draw from, starting at AllDocuments (0), the enum's
 * default value; SavedSearches displays as Search Results.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum DocumentSourceTypes : byte
    {
        [Description("All Documents")]
        AllDocuments = 0,
        [Description("Tags")]
        Tags = 1,
        [Description("Search Results")]
        SavedSearches = 2,
        [Description("Included Documents")]
        IncludedDocuments = 3,
        [Description("Excluded Documents")]
        ExcludedDocuments = 4,
        [Description("Exported Documents")]
        ExportedDocuments = 5
    }
}
