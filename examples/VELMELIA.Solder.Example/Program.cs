// Example for 028 VELMELIA.Solder: builds a small plug-in assembly, finds its plug-in types with
// PluginManager (scanned in a throwaway AppDomain), creates one in its own AppDomain, calls it
// across the boundary through its remoting proxy, and disposes it (which unloads that domain).
using System;
using System.CodeDom.Compiler;
using System.IO;
using Greeting;
using Microsoft.CSharp;
using VELMELIA.Logging;
using VELMELIA.Solder;

internal static class Program
{
    private const string PluginSource = @"
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Greeting.Plugins
{
    [Description(""Shouting greeter""), Guid(""6f1d2c3a-0b7e-4b8a-9a51-3c2f1e0d9b11"")]
    public class ShoutingGreeter : MarshalByRefObject, Greeting.IGreeter
    {
        public string Greet(string name) { return ""HELLO, "" + name.ToUpperInvariant() + ""!""; }
        public string DomainName { get { return AppDomain.CurrentDomain.FriendlyName; } }
    }

    // Not a plug-in: it does not derive from MarshalByRefObject.
    public class LocalOnlyGreeter : Greeting.IGreeter
    {
        public string Greet(string name) { return name; }
        public string DomainName { get { return """"; } }
    }
}";

    /// <summary>Writes the host domain's log lines to the console.</summary>
    private sealed class ConsoleLogTarget : ILogTarget
    {
        public string LogTargetName => "console";
        public LogLevel LoggingLevel { get; set; } = LogLevel.Info;
        public void Log(LogLevel level, string message) { if (LoggingLevel.IsLevelLoggable(level)) Console.WriteLine($"  log {level}: {message}"); }
        public void Log(LogLevel level, VELMELIALoggerInterpolator message) => Log(level, message.ToString());
        public void Log(LogLevel level, Func<string> messageProvider) => Log(level, messageProvider());
        public void Log(LogLevel level, string format, params object[] args) => Log(level, string.Format(format, args));
    }

    private static int Main()
    {
        string hostDir = AppDomain.CurrentDomain.BaseDirectory;
        string pluginDir = Path.Combine(Path.GetTempPath(), "solder-example-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(pluginDir);
        string pluginFile = Path.Combine(pluginDir, "Greeting.Plugins.dll");

        var options = new CompilerParameters { OutputAssembly = pluginFile, GenerateExecutable = false };
        options.ReferencedAssemblies.Add("System.dll");
        options.ReferencedAssemblies.Add(typeof(IGreeter).Assembly.Location);
        CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, PluginSource);
        if (built.Errors.HasErrors)
        {
            foreach (CompilerError e in built.Errors) Console.WriteLine(e);
            return 1;
        }
        Console.WriteLine("built plug-in " + pluginFile);

        Log.Logger.Default = new ConsoleLogTarget();
        // Without a LoggerFactory the plug-in domains log to the bit bucket. (A factory subclass is
        // sent by value into each plug-in domain, so its assembly must load from the plug-in folder.)
        var manager = new PluginManager<IGreeter>();
        // The scan domain is rooted at the host folder, where the contract assembly lies.
        var found = manager.GetPluginDefinitionsFromFile(pluginFile, hostDir);
        foreach (var definition in found)
        {
            Console.WriteLine($"found {definition.Name} {definition.Guid} {definition.TypeName}");
        }

        foreach (var definition in found)
        {
            using (definition)
            {
                // The instance lives in a new domain rooted at the plug-in folder; the host folder
                // is a lookup location so the contract resolves there.
                IGreeter greeter = definition.CreateInstance(hostDir);
                Console.WriteLine($"{greeter.Greet("world")} (from domain '{greeter.DomainName}', host domain '{AppDomain.CurrentDomain.FriendlyName}', proxy: {System.Runtime.Remoting.RemotingServices.IsTransparentProxy(greeter)})");
            }
        }

        Directory.Delete(pluginDir, true);
        Console.WriteLine("plug-in domains unloaded");
        return 0;
    }
}
