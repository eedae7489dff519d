/*
 * Discovers plugins of type TPlugin by scanning files in a temporary PluginLoadContext and turning
 * each type found into a PluginDefinition. The scan context and its domain are unloaded before the
 * results are returned. The definitions carry only type data, and each one creates its own domain
 * later when instantiated. A null LoggerFactory is passed through, and the plugin domain then
 * falls back to a default LoggerFactory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace VELMELIA.Solder
{
    public sealed class PluginManager<TPlugin> where TPlugin : class
    {
        private readonly LoggerFactory loggerFactory;

        public PluginManager(LoggerFactory loggerFactory) => this.loggerFactory = loggerFactory;

        public PluginManager() : this(null) { }

        public IReadOnlyCollection<PluginDefinition<TPlugin>> GetPluginDefinitionsFromFile(string file, string baseDirectory = null)
        {
            Log.Info($"Looking for plugins in file '{file}'", nameof(GetPluginDefinitionsFromFile));
            // When baseDirectory is given, it becomes the scan domain's base instead of the file's
            // own directory, and no extra lookup directories are used.
            var dir = baseDirectory == null ? Path.GetDirectoryName(file) : baseDirectory;

            if (!File.Exists(file))
            {
                throw new InvalidOperationException($"Cannot load plugins from file {file}, it does not exist");
            }

            // The list is fully built before disposal, so returning inside using yields complete
            // results after the domain is unloaded.
            using (var context = new PluginLoadContext(dir, Enumerable.Empty<string>(), loggerFactory))
            {
                var plugins = new List<PluginDefinition<TPlugin>>();
                var foundPlugins = GetPluginsFromFile(context, file);
                plugins.AddRange(foundPlugins);
                return plugins;
            }
        }

        public IReadOnlyCollection<PluginDefinition<TPlugin>> GetPluginFromDirectories(IEnumerable<string> pluginDirectories)
        {
            var pluginDefintions = new List<PluginDefinition<TPlugin>>();

            foreach (var directory in pluginDirectories)
            {
                pluginDefintions.AddRange(GetPluginsFromDirectory(directory));
            }

            // Definitions from all directories are concatenated in input order, and nothing
            // removes a type found more than once.
            return new ReadOnlyCollection<PluginDefinition<TPlugin>>(pluginDefintions.ToList());
        }

        private IEnumerable<PluginDefinition<TPlugin>> GetPluginsFromDirectory(string dir)
        {
            Log.Info($"Looking for plugins in directory '{dir}'", nameof(GetPluginsFromDirectory));

            // One scan domain serves every file under dir, and dir is also its lookup location for
            // dependencies.
            using (var context = new PluginLoadContext(dir, new string[] { dir }, loggerFactory))
            {
                // Searches recursively, keeping .dll and .exe files by case-insensitive extension,
                // so 'Plugin.DLL' and 'Tool.exe' are both kept.
                var dlls = Directory
                    .GetFiles(dir, "*.*", SearchOption.AllDirectories)
                    .Where(d => d.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || d
                    .EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    .ToList();

                var plugins = new List<PluginDefinition<TPlugin>>();

                foreach (var file in dlls)
                {
                    // No error is caught per file, so a file that cannot be loaded as an assembly
                    // ends the whole directory scan with that exception.
                    var foundPlugins = GetPluginsFromFile(context, file);
                    plugins.AddRange(foundPlugins);
                }

                return plugins;
            }
        }

        private IReadOnlyCollection<PluginDefinition<TPlugin>> GetPluginsFromFile(PluginLoadContext context, string file)
        {
            // Runs in the scan domain, and only the PluginTypeDefinition values come back across
            // the boundary.
            var pluginTypeNames = context.GetPluginTypes<TPlugin>(file);

            var plugins = pluginTypeNames
                .Select(typeName => new PluginDefinition<TPlugin>(typeName, loggerFactory))
                .ToList();

            Log.Debug($"Found {plugins.Count} plugins in file '{file}'", nameof(GetPluginsFromFile));
            return new ReadOnlyCollection<PluginDefinition<TPlugin>>(plugins);
        }
    }
}
