/*
 * Tests a plug-in manager that finds implementations of a contract interface in assembly files and
 * creates them in separate application domains. The constructor compiles a small plug-in assembly
 * from source into a new temporary folder, next to a text file that is not an assembly, and
 * Dispose deletes that folder; xUnit builds a new instance per test, so each test has its own
 * folder. The tests cover discovering a definition and its metadata, creating a remoted instance
 * and unloading it, loading from a renamed file, the resolver's assembly cache, and which types
 * count as plug-ins.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;
using VELMELIA.Solder;
using Xunit;

namespace VELMELIA.Solder.Tests
{
    /// <summary>The contract the test plug-ins implement; the plug-in domain resolves it from this folder.</summary>
    public interface ICalculator
    {
        int Add(int a, int b);

        string Domain { get; }
    }

    public class PluginManagerTests : IDisposable
    {
        /// <summary>
        /// Of the four classes only Adder is public, concrete and derived from MarshalByRefObject;
        /// each of the others lacks exactly one of those. The Description and Guid attributes
        /// supply the definition's Name and Guid.
        /// </summary>
        private const string Source = @"
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace Plugins
{
    [Description(""Adder""), Guid(""0c6f7c1e-8a57-4d5e-9a1f-5b0f3e2d4c11"")]
    public class Adder : MarshalByRefObject, VELMELIA.Solder.Tests.ICalculator
    {
        public int Add(int a, int b) { return a + b; }
        public string Domain { get { return AppDomain.CurrentDomain.FriendlyName; } }
    }
    public class NotRemotable : VELMELIA.Solder.Tests.ICalculator
    {
        public int Add(int a, int b) { return 0; }
        public string Domain { get { return null; } }
    }
    public abstract class AbstractAdder : MarshalByRefObject, VELMELIA.Solder.Tests.ICalculator
    {
        public abstract int Add(int a, int b);
        public string Domain { get { return null; } }
    }
    internal class HiddenAdder : MarshalByRefObject, VELMELIA.Solder.Tests.ICalculator
    {
        public int Add(int a, int b) { return 0; }
        public string Domain { get { return null; } }
    }
}";

        /// <summary>
        /// The folder of the test assembly, passed as a search path so that plug-in domains can
        /// resolve ICalculator.
        /// </summary>
        private readonly string testDir = Path.GetDirectoryName(typeof(ICalculator).Assembly.Location);
        /// <summary>
        /// A random suffix keeps folders from different test instances apart.
        /// </summary>
        private readonly string pluginDir = Path.Combine(Path.GetTempPath(), "solder-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string pluginFile;

        public PluginManagerTests()
        {
            // The plug-in goes into a sub folder, which tests the deep search and gives the domain
            // name its "sub" part.
            Directory.CreateDirectory(Path.Combine(pluginDir, "sub"));
            pluginFile = Path.Combine(pluginDir, "sub", "Calculators.dll");
            // References System.dll and the test assembly, so the compiled classes can implement
            // ICalculator.
            var options = new CompilerParameters { OutputAssembly = pluginFile };
            options.ReferencedAssemblies.Add("System.dll");
            options.ReferencedAssemblies.Add(typeof(ICalculator).Assembly.Location);
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, Source);
            // Any compile errors are joined into the failure message.
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
            File.WriteAllText(Path.Combine(pluginDir, "notes.txt"), "not an assembly");
        }

        public void Dispose()
        {
            // Only IO and access errors are ignored, so a folder that cannot be deleted does not
            // fail the test.
            try { Directory.Delete(pluginDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void FindsAPluginCreatesItInItsOwnDomainAndUnloadsItOnDispose()
        {
            // Single requires exactly one qualifying type in the file; TypeName is the type name
            // followed by the short assembly name.
            var definition = new PluginManager<ICalculator>().GetPluginDefinitionsFromFile(pluginFile, testDir).Single();
            Assert.Equal("Adder", definition.Name);
            Assert.Equal(new Guid("0c6f7c1e-8a57-4d5e-9a1f-5b0f3e2d4c11"), definition.Guid);
            Assert.Equal("Plugins.Adder, Calculators", definition.TypeName);

            // Domain is evaluated inside the plug-in, so it reports that domain's FriendlyName,
            // which must differ from the test domain's name and begin with the prefix that
            // contains the sub folder name.
            ICalculator calculator = definition.CreateInstance(testDir);
            Assert.Equal(5, calculator.Add(2, 3));
            Assert.StartsWith("Plugin_sub_", calculator.Domain);
            Assert.NotEqual(AppDomain.CurrentDomain.FriendlyName, calculator.Domain);

            // After Dispose, calls through the existing proxy must throw, which shows that the
            // plug-in's domain is gone.
            definition.Dispose();
            Assert.ThrowsAny<Exception>(() => calculator.Add(1, 1));
        }

        [Fact]
        public void APluginFileNamedOtherThanItsAssemblyIsCreatedFromThatFile()
        {
            // The resolver looks for "<assembly name>.dll" in its folders; this file is named
            // otherwise, so only the given file itself holds the plug-in.
            var renamed = Path.Combine(pluginDir, "sub", "Renamed.dll");
            File.Move(pluginFile, renamed);
            var definition = new PluginManager<ICalculator>().GetPluginDefinitionsFromFile(renamed, testDir).Single();
            Assert.Equal(5, definition.CreateInstance(testDir).Add(2, 3));
            definition.Dispose();
        }

        [Fact]
        public void AResolveByShortNameGivesTheLoadedAssemblyCachedUnderItsFullName()
        {
            // The resolver caches the domain's assemblies under their full names when it is made.
            var resolverType = typeof(PluginManager<>).Assembly.GetType("VELMELIA.Solder.AssemblyResolver");
            // The resolver type is internal, so it is created by reflection with the current
            // domain and an empty list of extra folders.
            var resolver = Activator.CreateInstance(resolverType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { AppDomain.CurrentDomain, new string[0] }, null);
            // Both delegates are bound to this resolver instance, so they compare equal to any
            // handler it registered for the same methods.
            var resolve = (ResolveEventHandler)Delegate.CreateDelegate(typeof(ResolveEventHandler), resolver, "ResolveAssembly");
            var reflectionOnlyResolve = (ResolveEventHandler)Delegate.CreateDelegate(typeof(ResolveEventHandler), resolver, "ReflectionOnlyAssemblyResolve");
            try
            {
                var expected = typeof(Assert).Assembly;
                // A lookup by short name must return the very Assembly object already loaded,
                // found through the cache that is keyed by full name.
                Assert.Same(expected, resolve(null, new ResolveEventArgs(expected.GetName().Name)));
            }
            finally
            {
                // Removing equal delegates detaches the resolver's handlers for those two methods
                // from the current domain, so it does not go on resolving for later tests.
                AppDomain.CurrentDomain.AssemblyResolve -= resolve;
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= reflectionOnlyResolve;
            }
        }

        [Fact]
        public void OnlyPublicConcreteRemotableImplementationsCountAndDirectoriesAreSearchedDeep()
        {
            // A plug-in folder ships its contract; the scan domain resolves it there. NotRemotable
            // (no MarshalByRefObject), AbstractAdder and HiddenAdder are left out, and so is the
            // contract assembly itself; the text file is not looked at.
            File.Copy(typeof(ICalculator).Assembly.Location, Path.Combine(pluginDir, Path.GetFileName(typeof(ICalculator).Assembly.Location)));
            // The scan recurses into sub and skips the copied contract assembly and the text file,
            // leaving Adder as the only definition.
            var found = new PluginManager<ICalculator>().GetPluginFromDirectories(new[] { pluginDir });
            Assert.Equal(new[] { "Plugins.Adder, Calculators" }, found.Select(d => d.TypeName).ToArray());

            var missing = Path.Combine(pluginDir, "missing.dll");
            // A file that does not exist gives InvalidOperationException rather than a file IO
            // exception.
            Assert.Throws<InvalidOperationException>(() => new PluginManager<ICalculator>().GetPluginDefinitionsFromFile(missing));
        }
    }
}
