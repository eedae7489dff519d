/*
 * Loads assemblies the runtime cannot find from this assembly's own folder; a lock and a flag make
 * Initialize attach the resolve handler only once.
 */
using System;
using System.IO;
using System.Reflection;

namespace IxvaroHiddenTextExtractor;

internal static class AssemblyInitializer
{
    private static readonly object InitializerLock = new();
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

    private static Assembly? LoadFromSameFolder(object sender, ResolveEventArgs args)
    {
        var folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (folderPath == null) return null;
        // Only the simple name is kept, so version, culture and public key are ignored when
        // matching a .dll file.
        var assemblyName = new AssemblyName(args.Name).Name;
        if (assemblyName == null) return null;
        var assemblyPath = Path.Combine(folderPath, assemblyName + ".dll");
        return File.Exists(assemblyPath) ? Assembly.LoadFrom(assemblyPath) : null;
    }
}
