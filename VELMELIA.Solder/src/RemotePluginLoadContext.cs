/*
 * Runs inside a plugin app domain, where PluginLoadContext constructs it and then uses it through
 * a proxy. It installs an AssemblyResolver on that domain, sets the domain's default log target,
 * scans files for plugin types, and creates plugin instances in the same domain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;

namespace VELMELIA.Solder
{
    internal sealed class RemotePluginLoadContext : MarshalByRefObject, IPluginLoadContext, IDisposable
    {
        private readonly AppDomain appDomain;
        private readonly AssemblyResolver assemblyResolver;
        private bool _disposedValue;

        public RemotePluginLoadContext(string pluginDirectory, IEnumerable<string> lookupDirectories, LoggerFactory loggerFactory, AppDomain appDomain)
        {
            // Sets the default initial lease for marshal-by-reference objects in this domain to
            // 365 days. This governs how long this context and the plugin objects created here
            // stay reachable through proxies without renewal.
            LifetimeServices.LeaseTime = TimeSpan.FromDays(365);
            this.appDomain = appDomain;
            // Puts the plugin directory first, then the lookup directories, with exact duplicates
            // removed, so 'p' with ['p', 'lib'] gives ['p', 'lib'].
            var locations = new[] { pluginDirectory }.Concat(lookupDirectories).Distinct().ToArray();
            assemblyResolver = new AssemblyResolver(appDomain, locations);
            // A null factory falls back to a new LoggerFactory.
            VELMELIA.Logging.Log.Logger.Default = (loggerFactory ?? new LoggerFactory()).CreateLogTarget();
        }

        public TPlugin CreateInstance<TPlugin>(PluginTypeDefinition typeName) where TPlugin : class
        {
            // Loaded through the resolver, which reuses an assembly already in the domain that has
            // the same full name.
            var assembly = this.assemblyResolver.LoadFrom(typeName.Location);
            // TypeName has the form 'Full.Type, Assembly', so the text before the first comma is
            // the full type name; 'Demo.Widget, Demo' gives 'Demo.Widget'.
            var shortname = typeName.TypeName.Split(',').FirstOrDefault();
            var type = assembly.GetTypes().FirstOrDefault(t => t.FullName == shortname);
            ReflectionUtils.ValidatePluginType<TPlugin>(type);
            // Creating by assembly name and type name uses the public parameterless constructor,
            // and the as cast gives null if the object is not a TPlugin.
            var instance = this.appDomain.CreateInstanceAndUnwrap(assembly.FullName, type.FullName);
            Log.Info($"Created instance of {instance.GetType().Name}", nameof(CreateInstance));
            return instance as TPlugin;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public IReadOnlyCollection<PluginTypeDefinition> GetPluginTypes<T>(string file)
        {
            // LoadFile loads this exact file into the current domain, and only the public exported
            // types are checked.
            var assembly = Assembly.LoadFile(file);
            var pluginTypes = new List<PluginTypeDefinition>();

            foreach (var type in assembly.GetExportedTypes())
            {
                if (ReflectionUtils.IsValidPluginType<T>(type))
                {
                    var guid = ReflectionUtils.GetGuid(type);
                    // The name falls back to the Guid's string form when the type has no
                    // Description.
                    var name = ReflectionUtils.GetDescription(type) ?? guid.ToString();
                    pluginTypes.Add(new PluginTypeDefinition(guid, name, file, GetTypeNameAndAssembly(type)));
                }
            }

            return pluginTypes;
        }

        private static string GetTypeNameAndAssembly(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var assembly = type.Assembly.GetName();
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", type.FullName, assembly.Name);
        }

        private void Dispose(bool disposing)
        {
            // Holds no resources itself; PluginLoadContext is what unloads the domain.
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }
    }
}
