using System;
using System.Collections.Generic;
using System.Reflection;

namespace VELMELIA.Solder
{
    [Serializable]
    internal sealed class AssemblyCache
    {
        private readonly IDictionary<AssemblyIdentifier, Assembly> cache = new Dictionary<AssemblyIdentifier, Assembly>();

        public void Cache(Assembly assembly)
        {
            // Dictionary.Add throws ArgumentException when the identifier is already present.
            cache.Add(assembly, assembly);
            Log.Trace($"Caching assembly '{assembly?.FullName}' from '{assembly?.Location}'", nameof(Cache));
        }

        public void Cache(AssemblyIdentifier identifier, Assembly assembly)
        {
            cache.Add(identifier, assembly);
            Log.Trace($"Cached assembly with identifier '{identifier}' from '{assembly?.Location}'", nameof(Cache));
        }

        public Assembly GetAssembly(AssemblyIdentifier assemblyName)
        {
            if (IsCached(assemblyName))
            {
                // A name cached with a null assembly also returns null here, even though IsCached
                // reports true for it.
                return cache[assemblyName];
            }

            return null;
        }

        public bool IsCached(AssemblyIdentifier assemblyName) => cache.Keys.Contains(assemblyName);
    }
}
