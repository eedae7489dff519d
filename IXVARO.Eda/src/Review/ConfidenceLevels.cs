/*
 * Confidence level choices; the values 2 and 4 are codes, not percentages.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum ConfidenceLevels : byte
    {
        [Description("95%")]
        NinetyFive = 2,
        [Description("99%")]
        NinetyNine = 4
    }
}
