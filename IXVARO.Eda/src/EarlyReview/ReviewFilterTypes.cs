/*
 * Review filter kinds stored as a byte: Session, Mine, Skipped or All.
 */
namespace IXVARO.Eda.EarlyReview
{
    public enum ReviewFilterTypes : byte
    {
        Session,
        Mine,
        Skipped,
        All
    }
}
