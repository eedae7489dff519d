/*
 * Decision outcomes for a reviewed item; None (0) is the default.
 */
namespace IXVARO.Eda.Review
{
    public enum ReviewDecisionTypes
    {
        None = 0,
        FalsePositive = 1,
        FalseNegative = 2
    }
}
