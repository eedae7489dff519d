/*
 * The long version of the same sum: Value is committed plus draft, and Commit stores it.
 */
namespace DiscoveryPortal.Common;

public sealed record DraftInt64 : Draft<long>
{
    public DraftInt64() : base()
    {
    }
    
    public DraftInt64(long seed) : base(seed)
    {
    }

    protected override long ComputeValue(long committed, long draft)
    {
        return committed + draft;
    }
}
