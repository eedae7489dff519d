/*
 * An IDictionary that also exposes the dictionary object it wraps.
 */
using System.Collections.Generic;
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedDictionary : IDictionary
    {
        object UnderlyingDictionary { get; }
    }
}
