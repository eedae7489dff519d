/*
 * Splits a script resource name into application version, script name and script number. The
 * one-argument Parse treats every dot-separated segment before the first one holding an underscore
 * as the resource base.
 */
using System;
using System.Linq;

namespace IXVARO.SchemaManager
{
    internal sealed class ResourceParser
    {
        public static ResourceInformation Parse(string resource)
        {
            // in here we have migration script, those starting with _{n}_{name} e.g. _00._30._026_999__8_6_8_228
            // we need only relative path hence to extract resource base and apply extension to get right path
            
            var resourceBase = resource.Split('.')
                .TakeWhile(f => !f.Contains("_"));
            var resourceBaseString = string.Join(".", resourceBase);

            return Parse(resource, resourceBaseString);
        }

        public static ResourceInformation Parse(string resource, string resourceBase)
        {
            if (!resource.StartsWith(resourceBase)) throw new InvalidOperationException($"resource should start with '{resourceBase}'");

            var shortPath = resource.Substring(resourceBase.Length).TrimStart('.');

            // For "A.B._01._02._03.005_name.sql" the base is "A.B", the short path is
            // "_01._02._03.005_name.sql", the application version is 1.2.3, the script name is
            // "005_name.sql" and the script version is 5.
            var applicationVersion = GetAppVersion(shortPath);
            var (scriptName, scriptVersion) = GetScriptVersion(shortPath);


            return new ResourceInformation(scriptName, resource, applicationVersion, scriptVersion);
        }

        private static Version GetAppVersion(string shortPath)
        {
            var resourceParts = shortPath.Split('.')
                .Take(3)
                .Select(s => s.TrimStart('_'));

            return new Version(string.Join(".", resourceParts));
        }

        private static (string, int) GetScriptVersion(string shortPath)
        {
            var scriptName = shortPath.Split(new[] { '.' }, 4).Last();
            // The text before the first underscore must be an integer, or int.Parse throws.
            var scriptVersion = int.Parse(scriptName.Split(new[] { '_' }, 3).Take(1).FirstOrDefault());

            return (scriptName, scriptVersion);
        }
    }
}
