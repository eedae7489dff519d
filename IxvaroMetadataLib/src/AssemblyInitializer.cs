using System;
using System.IO;
using System.Reflection;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// Resolves dependent assemblies from the folder holding this assembly, which matters when a
    /// host loads it through COM from another directory.
    /// </summary>
    internal static class AssemblyInitializer
    {
        private static readonly object InitializerLock = new object();
        private static bool isInitialized;

        public static void Initialize()
        {
            lock (InitializerLock)
            {
                if (isInitialized)
                    return;
                AppDomain.CurrentDomain.AssemblyResolve += LoadFromSameFolder;
                isInitialized = true;
            }
        }

        private static Assembly LoadFromSameFolder(object sender, ResolveEventArgs args)
        {
            var folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (folderPath == null) return null;
            var assemblyName = new AssemblyName(args.Name).Name;
            var assemblyPath = Path.Combine(folderPath, assemblyName + ".dll");
            return File.Exists(assemblyPath) ? Assembly.LoadFrom(assemblyPath) : null;
        }
    }
}
