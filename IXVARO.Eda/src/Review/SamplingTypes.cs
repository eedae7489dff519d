/*
 * Ways to size a sample: by confidence level and margin of error, by percentage, by fixed count,
 * or the whole review set.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum SamplingTypes : byte
    {
        [Description("Specify confidence level and margin of error")]
        Statistical = 1,
        [Description("Percentage Sample")]
        Percentage = 2,
        [Description("Specify a fixed size")]
        FixedSize = 3,
        [Description("Entire Review Set")]
        AllDocuments = 4
    }
}
