/*
 * Selects processing steps as bit flags that combine with bitwise OR; each member is a single bit
 * from 1 to 64.
 */
using System;

namespace IXVARO.PstMsgProcessor
{
    [Flags]
    public enum Activity
    {
        GetMessageStore = 1 << 0,
        GetNameToIdMapping = 1 << 1,
        GetFolders = 1 << 2,
        GetMessageIds = 1 << 3,
        GetMessages = 1 << 4,
        CountMessages = 1 << 5,
        Search = 1 << 6,
        /// <summary>
        /// All three store-level steps at once: 1 | 2 | 4 = 7.
        /// </summary>
        GetCommonProperties = GetMessageStore | GetNameToIdMapping | GetFolders,
    }
}
