/*
 * Defines the contract for a plugin load context: scan a file for plugin types of T, and create an
 * instance of a found type.
 */
using System;
using System.Collections.Generic;

namespace VELMELIA.Solder
{
    internal interface IPluginLoadContext : IDisposable
    {
        TPlugin CreateInstance<TPlugin>(PluginTypeDefinition typeName) where TPlugin : class;

        IReadOnlyCollection<PluginTypeDefinition> GetPluginTypes<T>(string file);
    }
}
