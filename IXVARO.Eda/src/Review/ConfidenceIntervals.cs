/*
 * Margin-of-error choices; the byte value is an ordinal, not the percentage, so TwoPointFive is 3.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum ConfidenceIntervals : byte
    {
        [Description("±1%")]
        One = 1,
        [Description("±2%")]
        Two = 2,
        [Description("±2.5%")]
        TwoPointFive = 3,
        [Description("±5%")]
        Five = 4
    }
}
