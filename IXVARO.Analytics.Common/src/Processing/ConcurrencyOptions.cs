/*
 * Settings shared by Mapper and Iterator. The defaults are one worker loop, no cancellation and an
 * effectively unbounded buffer of int.MaxValue items.
 */
using System.Threading;

namespace IXVARO.Analytics.Common.Processing
{
    public class ConcurrencyOptions
    {
        public ConcurrencyOptions()
        {
            MaxDegreeOfParallelism = 1;
            CancellationToken = CancellationToken.None;
            OutputBufferCapacity = int.MaxValue;
        }

        public int MaxDegreeOfParallelism { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public int OutputBufferCapacity { get; set; }
    }
}
