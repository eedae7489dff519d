/*
 * Describes one discovered plugin type and creates instances of it, each in a fresh
 * PluginLoadContext whose domain is rooted at the plugin file's directory. Every context created
 * is kept until Dispose, which unloads them all, so instances created earlier become unusable once
 * the definition is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VELMELIA.Solder
{
    public sealed class PluginDefinition<TPlugin> : IDisposable where TPlugin : class
    {
        private readonly LoggerFactory loggerFactory;
        private readonly PluginTypeDefinition pluginTypeDefinition;
        private bool disposedValue = false;
        private IList<PluginLoadContext> loadContexts = new List<PluginLoadContext>();

        internal PluginDefinition(PluginTypeDefinition pluginTypeDefinition, LoggerFactory loggerFactory)
        {
            this.pluginTypeDefinition = pluginTypeDefinition;
            this.loggerFactory = loggerFactory;
        }

        public Guid Guid => pluginTypeDefinition.Guid;
        public string Location => pluginTypeDefinition.Location;
        public string Name => pluginTypeDefinition.Name;
        public string TypeName => pluginTypeDefinition.TypeName;

        public TPlugin CreateInstance(params string[] assemblyLookupDirectories)
        {
            // Location is the plugin file path, so its directory becomes the new domain's base and
            // first lookup location, followed by the given directories.
            var context = new PluginLoadContext(Path.GetDirectoryName(Location), assemblyLookupDirectories, loggerFactory);
            loadContexts.Add(context);
            return context.CreateInstance<TPlugin>(pluginTypeDefinition);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var context in loadContexts)
                    {
                        // Each context is disposed separately, so one that fails to unload is
                        // logged and the others are still unloaded.
                        DisposeLoadContext(context);
                    }
                }

                disposedValue = true;
            }
        }

        private void DisposeLoadContext(PluginLoadContext context)
        {
            try
            {
                context.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to dispose of context, error: {Log.ToLogMessage(ex)}", nameof(DisposeLoadContext));
            }
        }
    }
}
