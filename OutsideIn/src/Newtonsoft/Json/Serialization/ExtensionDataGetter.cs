using System.Collections.Generic;

namespace Newtonsoft.Json.Serialization
{
    //
    // Summary:
    //     Represents a method that gets extension data for an object during serialization.
    //
    // Parameters:
    //   o:
    //     The object to get extension data from.
    internal delegate IEnumerable<KeyValuePair<object, object>> ExtensionDataGetter(object o);
}
