/*
 * States a review batch can be in; 0 matches no member.
 */
namespace IXVARO.Eda.Review
{
    public enum ReviewBatchState : byte
    {
        Available = 1,
        Assigned = 2,
        Completed = 3
    }
}
