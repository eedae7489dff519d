/*
 * Enumerates the given resource names of one assembly as descriptors.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IXVARO.Analytics.Common.ResourceManagement
{
    public class AssemblyResources : IResourceSelector
	{
		private readonly Assembly _assembly;
		private readonly IEnumerable<string> _resourceNames;

		internal AssemblyResources(Assembly assembly, IEnumerable<string> resourceNames)
		{
			_assembly = assembly;
			_resourceNames = resourceNames;
		}

		public IEnumerator<IResourceDescriptor> GetEnumerator()
		{
			// Descriptors are created lazily and anew on each enumeration, in the order of the
			// name sequence.
			return _resourceNames.Select(r => new AssemblyResourceDescriptor(_assembly, r)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
    }
}
