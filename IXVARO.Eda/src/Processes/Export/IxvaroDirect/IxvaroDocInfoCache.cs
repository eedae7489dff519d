using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// A cache of IxvaroDocInfo sorted by its integer key.
    /// </summary>
    public class IxvaroDocInfoCache 
        : SortedList<int, IxvaroDocInfo>, IIxvaroDocInfoCache
    {
    }
}
