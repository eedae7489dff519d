/*
 * Options for how hyphenated words are indexed, each with a Description example built on
 * "first-class"; dtsoHyphenAll (4) applies all three treatments.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Search
{
    public enum HyphenSettingsEnum
    {
        [Description("Ignore hyphens (index \"first-class\" as \"firstclass\")")]
        dtsoHyphenAsIgnore = 1,
        [Description("Treat hyphens as searchable (index \"first-class\" as \"first-class\")")]
        dtsoHyphenAsHyphen = 2,
        [Description("Treat hyphens as spaces (index \"first-class\" as \"first\" and \"class\")")]
        dtsoHyphenAsSpace = 3,
        [Description("All three")]
        dtsoHyphenAll = 4
    }
}
