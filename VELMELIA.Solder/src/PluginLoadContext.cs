/*
 * Creates a separate app domain rooted at a plugin directory and, inside it, a
 * RemotePluginLoadContext reached through a remoting proxy. Scanning and instantiation calls are
 * forwarded to that proxy, so plugin assemblies load in the new domain, not the caller's. Dispose
 * unloads the domain, which ends the proxy and any plugin objects created there. While the context
 * exists, it logs unhandled exceptions reported for its own domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;

namespace VELMELIA.Solder
{
    internal class PluginLoadContext : IDisposable
    {
        private readonly AppDomain appDomain;
        private readonly LoggerFactory loggerFactory;
        private readonly string[] lookupDirectories;
        private readonly string pluginDirectory;
        private readonly IPluginLoadContext remoteContext;
        private bool disposedValue = false;

        public PluginLoadContext(string pluginDirectory, IEnumerable<string> lookupDirectories, LoggerFactory loggerFactory)
        {
            // The domain is created first and the remote context last, because
            // CreateRemoteLoadContext reads appDomain and lookupDirectories.
            this.appDomain = CreateAppDomain(pluginDirectory);
            this.pluginDirectory = pluginDirectory ?? throw new ArgumentNullException(nameof(pluginDirectory));
            this.lookupDirectories = lookupDirectories.ToArray();
            this.loggerFactory = loggerFactory;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            remoteContext = CreateRemoteLoadContext(this.pluginDirectory);
        }

        public TPlugin CreateInstance<TPlugin>(PluginTypeDefinition typeDefinition) where TPlugin : class => remoteContext.CreateInstance<TPlugin>(typeDefinition);

        public void Dispose() => Dispose(disposing: true);

        public IReadOnlyCollection<PluginTypeDefinition> GetPluginTypes<T>(string file) => remoteContext.GetPluginTypes<T>(file);

        private static AppDomain CreateAppDomain(string pluginDirectory)
        {
            // ApplicationBase and PrivateBinPath both point to the plugin directory, so the
            // runtime's own probing in the new domain looks there.
            var setup = new AppDomainSetup
            {
                ApplicationBase = pluginDirectory,
                PrivateBinPath = pluginDirectory
            };

            var name = GenerateAppDomainName(pluginDirectory);
            // The new domain reuses the current domain's evidence.
            var domain = AppDomain.CreateDomain(name, AppDomain.CurrentDomain.Evidence, setup);
            Log.Info($"Created new app domain '{name}' in directory '{pluginDirectory}'", nameof(CreateAppDomain));
            return domain;
        }

        /// <summary>
        /// For example, 'plugins/Alpha' gives 'Plugin_Alpha_&lt;new guid&gt;'. The guid keeps the
        /// names distinct when several contexts share one directory.
        /// </summary>
        private static string GenerateAppDomainName(string file) => $"Plugin_{Path.GetFileNameWithoutExtension(file)}_{Guid.NewGuid()}";

        private RemotePluginLoadContext CreateRemoteLoadContext(string pluginDirectory)
        {
            var type = typeof(RemotePluginLoadContext);
            // Loads this library's own assembly file in the new domain and runs the
            // RemotePluginLoadContext constructor there. Of the arguments, the strings, the array
            // and the serializable LoggerFactory cross as copies, and the AppDomain crosses as a
            // reference. NonPublic in the flags allows non-public constructors to be bound as
            // well.
            return (RemotePluginLoadContext)appDomain
             .CreateInstanceFromAndUnwrap(
                 type.Assembly.Location,
                 type.FullName,
                 true,
                 BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static,
                 null,
                 new object[] { pluginDirectory, lookupDirectories, loggerFactory, appDomain },
                 null, null);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var appdomain = (AppDomain)sender;
            // Only exceptions whose sender is this context's domain are logged.
            if (appdomain.Id == appDomain.Id)
            {
                Log.Warning($"Error happened in app domain '{appdomain.FriendlyName}', error: {Log.ToLogMessage(e.ExceptionObject as Exception)}", nameof(CurrentDomain_UnhandledException));
            }
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // AppDomain.Unload throws if the domain cannot be unloaded; PluginDefinition
                    // logs such errors per context.
                    AppDomain.Unload(appDomain);
                }

                disposedValue = true;
            }
        }
    }
}
