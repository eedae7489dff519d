/*
 * Exposes a string-to-string dictionary of font name aliases.
 */
using System;
using System.Collections.Generic;

namespace OILink.API
{
    public interface IFontAliases
    {
        Dictionary<String, String> AliasList { get; }
    }
}
