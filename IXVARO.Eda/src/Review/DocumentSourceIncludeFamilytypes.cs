/*
 * Says whether family members are added to a document source; NotSpecified (0) is the enum's
 * default value.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum DocumentSourceIncludeFamilyTypes : byte
    {
        [Description("Not Specified")]
        NotSpecified = 0,
        [Description("Expand to include family")]
        ExpandToIncludeFamily = 1,
        [Description("Individual documents only")]
        IdentifiedDocumentsOnly = 2,
    }
}
