using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Controller.Grouping
{
    /// <summary>
    /// A cluster enumerates the families of similar documents it holds.
    /// </summary>
    public interface ICluster : IEnumerable<IFamily>
    {
    }
}
