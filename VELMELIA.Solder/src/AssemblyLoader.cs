/*
 * Performs loads for AssemblyResolver in the normal execution context: it lists the domain's
 * assemblies, loads a file, and loads by display name, logging each step. The members are virtual
 * so ReflectionOnlyAssemblyLoader can substitute reflection-only calls, and AppDomain is exposed
 * to subclasses for that purpose.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VELMELIA.Solder
{
    [Serializable]
    internal class AssemblyLoader
    {
        public AssemblyLoader(AppDomain appDomain) => AppDomain = appDomain;

        protected AppDomain AppDomain { get; }

        public virtual IEnumerable<Assembly> GetAssemblies()
        {
            Log.Trace("Retrieving assemblies", nameof(GetAssemblies));
            return AppDomain.GetAssemblies();
        }

        public virtual Assembly LoadAssembly(string file)
        {
            Log.Trace($"Loading assembly from {file}", nameof(LoadAssembly));
            // Assembly.LoadFrom is static and loads into the domain that runs this call, not
            // through the AppDomain property. It throws when the file cannot be loaded.
            var assembly = Assembly.LoadFrom(file);
            Log.Info($"Loaded {assembly.FullName} from {file}", nameof(LoadAssembly));
            return assembly;
        }

        public virtual Assembly LoadAssemblyByName(AssemblyIdentifier identifier)
        {
            Log.Trace($"Loading assembly by name {identifier}", nameof(LoadAssemblyByName));
            // Binds by full display name through the runtime's normal probing. A failed bind
            // throws, and TryLoadAssemblyName catches that.
            var assembly = AppDomain.Load(identifier.ToString());
            Log.Info($"Loaded assembly by name {identifier} from {assembly?.Location}", nameof(LoadAssemblyByName));
            return assembly;
        }
    }
}
