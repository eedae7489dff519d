/*
 * Exposes one assembly's resources as a sequence: each enumeration wraps every stored name in a
 * new AssemblyResourceDescriptor, so no descriptors are cached. The name sequence is kept as given
 * and is read again on every enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELMELIA.GenUtils.Resources
{
    public class AssemblyResources : IResourceSelector
    {
        private readonly Assembly AnAssembly;
        private readonly IEnumerable<string> ResourceNames;

        internal AssemblyResources(Assembly assembly, IEnumerable<string> resourceNames)
        {
            AnAssembly = assembly;
            ResourceNames = resourceNames;
        }

        public IEnumerator<IResourceDescriptor> GetEnumerator()
        {
            return ResourceNames.Select(r => new AssemblyResourceDescriptor(AnAssembly, r)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
