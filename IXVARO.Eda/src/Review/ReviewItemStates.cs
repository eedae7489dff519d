/*
 * States of a single review item; Pending (0) is the default value.
 */
namespace IXVARO.Eda.Review
{
    public enum ReviewItemStates : byte
    {
        Pending = 0,
        Skipped = 1,
        Complete = 2,
        PrimaryYes = 3,
        PrimaryNo = 4
    }
}
