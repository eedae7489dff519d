/*
 * Maps a Type to an assembly-name and type-name string pair, and back.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
    internal interface ISerializationBinder
    {
        Type BindToType(string assemblyName, string typeName);

        void BindToName(Type serializedType, out string assemblyName, out string typeName);
    }
}
