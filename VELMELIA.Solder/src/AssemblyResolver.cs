/*
 * Answers assembly binding failures for one app domain by hooking its AssemblyResolve and
 * ReflectionOnlyAssemblyResolve events. Each request is served, in order, from a per-context
 * cache, the domain's already-loaded assemblies, a '<name>.dll' file in an ordered list of lookup
 * directories, or binding by name. Execution loads and reflection-only loads each have their own
 * cache and loader, chosen by whichever handler fires. Cache and in-progress state are changed
 * under syncRoot. Monitor locks are reentrant, so a resolve triggered on the same thread during a
 * load re-enters, and the in-progress set stops recursion on the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VELMELIA.Solder
{
    internal sealed class AssemblyResolver : IAssemblyResolver
    {
        private readonly AssemblyLoader assemblyLoader;
        private readonly AssemblyCache assemblyCache = new AssemblyCache();
        private readonly List<string> assemblyLookupLocations;
        /// <summary>
        /// Holds the names whose resolution is currently running. IsAlreadyLoading adds names here
        /// and MarkAsLoaded removes them.
        /// </summary>
        private readonly HashSet<AssemblyIdentifier> loadingAssemblyNames = new HashSet<AssemblyIdentifier>();
        private readonly AssemblyLoader reflectionAssemblyLoader;
        private readonly object syncRoot = new object();
        private readonly AssemblyCache reflectionOnlyAssemblyCache = new AssemblyCache();

        public AssemblyResolver(AppDomain appDomain, string[] lookupLocations)
        {
            assemblyLookupLocations = new List<string>(lookupLocations);
            reflectionAssemblyLoader = new ReflectionOnlyAssemblyLoader(appDomain);
            assemblyLoader = new AssemblyLoader(appDomain);

            // The handlers are attached before the caches are seeded, and both handlers take the
            // same lock as the seeding below.
            appDomain.AssemblyResolve += ResolveAssembly;
            appDomain.ReflectionOnlyAssemblyResolve += ReflectionOnlyAssemblyResolve;
            lock (syncRoot)
            {
                // Seeds each cache with the assemblies the domain already holds in that context,
                // so resolving those names needs no scan.
                LoadCache(assemblyCache, assemblyLoader);
                LoadCache(reflectionOnlyAssemblyCache, reflectionAssemblyLoader);
            }
        }

        public IEnumerable<string> AssemblyLookupLocations => assemblyLookupLocations;

        public void AddLookupLocation(string dllPath)
        {
            assemblyLookupLocations.Add(dllPath);
            Log.Debug($"Added lookup location to assembly resolver {dllPath}", nameof(AddLookupLocation));
        }

        /// <summary>
        /// An index outside 0..Count appends instead, which is how the interface default of -1 ends
        /// up at the end. With 2 entries, index 0 makes the path the first one probed and index 2
        /// appends it.
        /// </summary>
        public void AddLookupLocation(string dllPath, int index)
        {
            if (index < 0 || index > assemblyLookupLocations.Count)
            {
                AddLookupLocation(dllPath);
                return;
            }

            assemblyLookupLocations.Insert(index, dllPath);
            Log.Debug($"Added lookup location at index {index} to assembly resolver {dllPath}", nameof(AddLookupLocation));
        }

        internal Assembly LoadFrom(string file)
        {
            // The assembly name is read from the file's metadata first, so the file is loaded only
            // when neither the cache nor the domain holds that exact full name. An assembly loaded
            // here is not cached; a later resolve finds it in the domain and caches it then.
            var assemblyName = AssemblyName.GetAssemblyName(file);
            lock (syncRoot)
            {
                return assemblyCache.GetAssembly(assemblyName) ?? GetAppDomainAssembly(assemblyName, assemblyLoader) ?? assemblyLoader.LoadAssembly(file);
            }
        }

        internal Assembly ReflectionOnlyLoadFrom(string file)
        {
            var assemblyName = AssemblyName.GetAssemblyName(file);
            lock (syncRoot)
            {
                return reflectionOnlyAssemblyCache.GetAssembly(assemblyName) ?? GetAppDomainAssembly(assemblyName, reflectionAssemblyLoader) ?? reflectionAssemblyLoader.LoadAssembly(file);
            }
        }

        private static void LoadCache(AssemblyCache cache, AssemblyLoader assemblyLoader)
        {
            Log.Trace("Loading assembly cache.", nameof(LoadCache));

            foreach (var assembly in assemblyLoader.GetAssemblies())
            {
                cache.Cache(assembly);
            }
        }

        private bool CanLoadFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }

            return File.Exists(file);
        }

        /// <summary>
        /// Scans the loader's current assemblies in order, matching full display names exactly, and
        /// returns null when none match.
        /// </summary>
        private Assembly GetAppDomainAssembly(AssemblyIdentifier identifier, AssemblyLoader assemblyLoader)
        {
            return assemblyLoader.GetAssemblies().FirstOrDefault(a => new AssemblyIdentifier(a.FullName).Equals(identifier));
        }

        private string GetFilePath(AssemblyIdentifier identifier)
        {
            foreach (var d in AssemblyLookupLocations)
            {
                var path = Path.Combine(d, $"{identifier.GetDllName()}.dll");
                if (File.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }

        private bool IsAlreadyLoadedInAppDomain(AssemblyIdentifier identifier, AssemblyLoader assemblyLoader)
        {
            var inappdomain = GetAppDomainAssembly(identifier, assemblyLoader);
            return inappdomain != null;
        }

        /// <summary>
        /// Checks and marks in one step: it returns true if the name is already in progress,
        /// otherwise records the name and returns false. The caller then owns the marker and must
        /// clear it.
        /// </summary>
        private bool IsAlreadyLoading(AssemblyIdentifier assemblyName)
        {
            if (loadingAssemblyNames.Contains(assemblyName))
            {
                return true;
            }
            else
            {
                loadingAssemblyNames.Add(assemblyName);
            }

            return false;
        }

        private Assembly LoadAssembly(AssemblyCache cache, AssemblyIdentifier identifier, AssemblyLoader assemblyLoader)
        {
            // This return happens before the try block so the finally below does not remove the
            // marker that the outer, still-running load of this name owns.
            if (IsAlreadyLoading(identifier))
            {
                return null;
            }

            try
            {
                Log.Debug($"Attempting to load {identifier}", nameof(LoadAssembly));
                // The sources are tried in order: cache, assemblies already in the domain, a file
                // from the lookup directories, then binding by name. The first hit wins.
                if (cache.IsCached(identifier))
                {
                    Log.Debug($"Loaded {identifier} from cache", nameof(LoadAssembly));
                    return cache.GetAssembly(identifier);
                }

                // Lets see if the app domain has loaded it for us
                if (IsAlreadyLoadedInAppDomain(identifier, assemblyLoader))
                {
                    Log.Debug($"{identifier} is already loaded, using that", nameof(LoadAssembly));
                    var assembly = GetAppDomainAssembly(identifier, assemblyLoader);
                    // Cached under the assembly's own full name.
                    cache.Cache(assembly);
                    return assembly;
                }

                var file = GetFilePath(identifier);

                if (CanLoadFile(file))
                {
                    // An assembly loaded from a file is returned without being cached here.
                    return assemblyLoader.LoadAssembly(file);
                }

                // This falls back to the runtime's own binding by name when no lookup location
                // holds the file. The result is cached under the requested name, as a miss is
                // below, since its full name may be cached already.
                if (TryLoadAssemblyName(identifier, assemblyLoader, out var fromName))
                {
                    cache.Cache(identifier, fromName);
                    return fromName;
                }

                // Caches the miss with a null assembly, so a later resolve of this exact name hits
                // the cache and returns null without probing again.
                cache.Cache(identifier, null);
                return null;
            }
            catch (BadImageFormatException ex)
            {
                // Load errors are logged and turned into a null return, which tells the runtime
                // this resolve found nothing.
                Log.Warning($"Unable to load file, it is likely a native: {identifier}, Error {Log.ToLogMessage(ex)}", nameof(LoadAssembly));
            }
            catch (FileLoadException ex)
            {
                Log.Warning($"Unable to load file, it is likely a native: {identifier}, Error {Log.ToLogMessage(ex)}", nameof(LoadAssembly));
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to assembly: {identifier}, Error {Log.ToLogMessage(ex)}", nameof(LoadAssembly));
            }
            finally
            {
                // Runs after every path past the in-progress check, including returns and caught
                // errors, so the name can be resolved again later.
                MarkAsLoaded(identifier);
            }

            return null;
        }

        private void MarkAsLoaded(AssemblyIdentifier assemblyName)
        {
            loadingAssemblyNames.Remove(assemblyName);
        }

        /// <summary>
        /// The runtime fires this for a missing reflection-only dependency, and args.Name is the
        /// requested display name.
        /// </summary>
        private Assembly ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Log.Trace($"Resolving reflection only assembly '{args.Name}'", nameof(ReflectionOnlyAssemblyResolve));
            lock (syncRoot)
            {
                return LoadAssembly(reflectionOnlyAssemblyCache, new AssemblyIdentifier(args.Name), reflectionAssemblyLoader);
            }
        }

        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Log.Trace($"Resolving assembly '{args.Name}'", nameof(ResolveAssembly));
            lock (syncRoot)
            {
                return LoadAssembly(assemblyCache, new AssemblyIdentifier(args.Name), assemblyLoader);
            }
        }

        private bool TryLoadAssemblyName(AssemblyIdentifier identifier, AssemblyLoader assemblyLoader, out Assembly assembly)
        {
            // Returns true whenever the loader returns without throwing. Any exception is logged
            // and yields false with a null assembly.
            assembly = null;
            try
            {
                Log.Debug($"Attempting to load {identifier} by name", nameof(TryLoadAssemblyName));
                assembly = assemblyLoader.LoadAssemblyByName(identifier);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to load assembly by name, {Log.ToLogMessage(ex)}", nameof(TryLoadAssemblyName));
            }

            return false;
        }
    }
}
