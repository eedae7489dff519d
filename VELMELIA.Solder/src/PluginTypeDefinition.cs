/*
 * Serializable value that describes one plugin type and is copied out of the scan domain. It holds
 * the identifying Guid, the display name, the plugin file path, and 'TypeFullName,
 * AssemblySimpleName'.
 */
using System;

namespace VELMELIA.Solder
{
    [Serializable]
    internal readonly struct PluginTypeDefinition
    {
        public PluginTypeDefinition(Guid guid, string name, string location, string typeName)
        {
            Location = location;
            TypeName = typeName;
            Name = name;
            Guid = guid;
        }

        public string Location { get; }
        public string TypeName { get; }
        public string Name { get; }

        public Guid Guid { get; }
    }
}
