/*
 * Value adds the draft to the committed total, and Commit folds that sum into committed.
 */
namespace DiscoveryPortal.Common;

public sealed record DraftInt32 : Draft<int>
{
    public DraftInt32() : base()
    {
    }
    
    public DraftInt32(int seed) : base(seed)
    {
    }

    protected override int ComputeValue(int committed, int draft)
    {
        return committed + draft;
    }
}
