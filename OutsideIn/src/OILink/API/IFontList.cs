/*
 * Holds font names, plus a flag that says whether the list includes or excludes them.
 */
using System;

namespace OILink.API
{
    public interface IFontList
    {
        String[] FontsList { get; }

        bool IsExcludeList { get; }
    }
}
