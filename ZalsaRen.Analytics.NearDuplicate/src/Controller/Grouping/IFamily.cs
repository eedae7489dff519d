/*
 * Exposes a family as a sequence of integer ids with a master document.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Controller.Grouping
{
    public interface IFamily : IEnumerable<int>
    {
        int MasterDocument { get; }
    }
}
