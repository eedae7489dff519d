/*
 * Entry points that build resource selectors from the calling assembly's embedded resources or
 * from a Resources folder beside it. Extension methods narrow a selector by a case-insensitive
 * prefix or suffix on Name and can be chained.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IXVARO.Analytics.Common.ResourceManagement
{
	public static class Resources
    {
        public static IResourceSelector FromThisAssembly()
        {
            var assembly = Assembly.GetCallingAssembly();
            var names = assembly.GetManifestResourceNames();

            return new AssemblyResources(assembly, names);
        }

        public static IResourceSelector FromThisAssemblyLocation()
        {
            var location = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            return new ContentResources(Path.Combine(location, "Resources"));
        }


        public static IResourceSelector InDirectory(this IResourceSelector self, string path)
        {
            // The prefix is trimmed and lowercased, and spaces become underscores, so "My Data"
            // matches names starting with "my_data".
            path = path.Trim().ToLowerInvariant().Replace(' ', '_');
            return new FilteredResourceSelector(self.Where(r => r.Name.ToLowerInvariant().StartsWith(path)));
        }

        public static IResourceSelector WithExtension(this IResourceSelector self, string extension)
        {
            extension = "." + extension.ToLowerInvariant();
            return new FilteredResourceSelector(self.Where(r => r.Name.ToLowerInvariant().EndsWith(extension)));
        }

        public static IResourceSelector WithFileName(this IResourceSelector self, string fileName)
        {
            // The leading dot requires a separator before the file name, so "list.txt" matches
            // "Root.list.txt" but not "Root.mylist.txt".
            string pathEnd = "." + fileName.ToLowerInvariant();
            return new FilteredResourceSelector(self.Where(r => r.Name.ToLowerInvariant().EndsWith(pathEnd)));
        }
    }
}
