/*
 * Entry points for finding resources. FromThisAssembly lists the caller's embedded resources, and
 * FromThisAssemblyLocation lists files in a "Resources" folder beside the caller's assembly.
 * InDirectory, WithExtension and WithFileName narrow any selector by wrapping a lazy Where in
 * FilteredResourceSelector. Filters can be chained; nothing runs until the result is enumerated,
 * and every enumeration re-runs the whole chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VELMELIA.GenUtils.Resources
{
    public static class Resources
    {
        public static IResourceSelector FromThisAssembly()
        {
            // GetCallingAssembly returns the assembly of the method that called this one, so the
            // result depends on where the call is made.
            Assembly calling = Assembly.GetCallingAssembly();
            string[] resources = calling.GetManifestResourceNames();
            return new AssemblyResources(calling, resources);
        }

        public static IResourceSelector InDirectory(this IResourceSelector self, string path)
        {
            // Lowercases the prefix and turns spaces into underscores before a prefix match on the
            // lowercased Name, e.g. "Data Files" matches names starting with "data_files".
            path = path.Trim().ToLowerInvariant().Replace(' ', '_');
            return new FilteredResourceSelector(self.Where(r => r.Name.ToLowerInvariant().StartsWith(path)));
        }

        public static IResourceSelector WithExtension(this IResourceSelector self, string extension)
        {
            // The dot is added here, so callers pass "json" rather than ".json"; the match ignores
            // case.
            extension = "." + extension.ToLowerInvariant();
            return new FilteredResourceSelector(
                self.Where(r => r.Name.ToLowerInvariant().EndsWith(extension)));
        }

        public static IResourceSelector WithFileName(this IResourceSelector self, string fileName)
        {
            return new FilteredResourceSelector(
                self.Select(r => new {r, pathEnd = r.PathDelimiter + fileName.ToUpperInvariant()})
                    .Where(c => c.r.FullPath.ToUpperInvariant().EndsWith(c.pathEnd))
                    .Select(c => c.r));
        }

        internal static IResourceSelector FromThisAssemblyLocation()
        {
            // The Location is converted through Uri to a local path, and the "Resources" folder
            // beside that file is used.
            string assemblyLocation = new Uri(Assembly.GetCallingAssembly().Location).LocalPath;
            return new ContentResources(Path.Combine(Path.GetDirectoryName(assemblyLocation), "Resources"));
        }
    }

    /// <summary>
    /// Wraps any sequence of descriptors without copying it, so filters are evaluated again on each
    /// enumeration.
    /// </summary>
    internal class FilteredResourceSelector : IResourceSelector
    {
        private readonly IEnumerable<IResourceDescriptor> Matches;

        public FilteredResourceSelector(IEnumerable<IResourceDescriptor> matches)
        {
            Matches = matches;
        }

        public IEnumerator<IResourceDescriptor> GetEnumerator()
        {
            return Matches.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
