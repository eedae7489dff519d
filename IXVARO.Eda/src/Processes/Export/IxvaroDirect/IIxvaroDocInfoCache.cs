using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// The IxvaroDocInfo of each exported document, by its integer key.
    /// </summary>
    public interface IIxvaroDocInfoCache : IDictionary<int, IxvaroDocInfo>
    {
    }
}
