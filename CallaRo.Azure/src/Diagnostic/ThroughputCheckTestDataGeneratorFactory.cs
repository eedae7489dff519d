/*
 * Creates a fresh test-data generator on each call; the generator constructor takes file size
 * first, so the arguments are passed in the reverse of Create's own order.
 */
using System.Diagnostics.CodeAnalysis;
using CallaRo.Azure.Interfaces.Diagnostic;

namespace CallaRo.Azure.Diagnostic
{
    [ExcludeFromCodeCoverage]
    internal class ThroughputCheckTestDataGeneratorFactory : IThroughputCheckTestDataGeneratorFactory
    {
        public IThroughputCheckTestDataGenerator Create(int filesCount, int fileSize)
        {
            return new ThroughputCheckTestDataGenerator(fileSize, filesCount);
        }
    }
}
