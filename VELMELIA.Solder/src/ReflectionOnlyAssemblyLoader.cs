/*
 * Reflection-only counterpart of AssemblyLoader: it lists assemblies, loads from a file and loads
 * by name in the reflection-only context, where assemblies can be inspected but their code cannot
 * run. Its overrides skip the base class logging.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VELMELIA.Solder
{
    [Serializable]
    internal class ReflectionOnlyAssemblyLoader : AssemblyLoader
    {
        public ReflectionOnlyAssemblyLoader(AppDomain appDomain) : base(appDomain)
        {
        }

        public override IEnumerable<Assembly> GetAssemblies() => AppDomain.ReflectionOnlyGetAssemblies();

        public override Assembly LoadAssembly(string file) => Assembly.ReflectionOnlyLoadFrom(file);

        public override Assembly LoadAssemblyByName(AssemblyIdentifier identifier) => Assembly.ReflectionOnlyLoad(identifier.ToString());
    }
}
