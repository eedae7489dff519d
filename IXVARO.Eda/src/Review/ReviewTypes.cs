/*
 * Review kinds; StandardReview displays as Linear Review, and no member has value 2.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Review
{
    public enum ReviewTypes : byte
    {
        [Description("Linear Review")]
        StandardReview = 1,
        [Description("Statistical Review")]
        StatisticalReview = 3
    }
}
