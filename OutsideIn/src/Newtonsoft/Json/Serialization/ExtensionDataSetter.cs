namespace Newtonsoft.Json.Serialization
{
    //
    // Summary:
    //     Represents a method that sets extension data for an object during deserialization.
    //
    // Parameters:
    //   o:
    //     The object to set extension data on.
    //
    //   key:
    //     The extension data key.
    //
    //   value:
    //     The extension data value.
    internal delegate void ExtensionDataSetter(object o, string key, object value);
}
