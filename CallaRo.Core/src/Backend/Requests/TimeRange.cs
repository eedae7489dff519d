/*
 * Serializable positional record with start and end offsets; nothing checks that Start precedes
 * End.
 */
using System;

namespace CallaRo.Core.Backend.Requests
{
    [Serializable]
    internal record TimeRange(DateTimeOffset Start, DateTimeOffset End)
    {
    }
}
