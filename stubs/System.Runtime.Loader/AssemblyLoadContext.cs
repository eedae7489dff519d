// Stand-in for System.Runtime.Loader.AssemblyLoadContext (absent from .NET Framework and Mono): the one default
// context of the AppDomain, with the members Microsoft.Data.SqlClient's netstandard2.0 build calls, mapped onto
// the AppDomain's AssemblyResolve/DomainUnload/ProcessExit events and Assembly.LoadFrom.
using System.Reflection;

namespace System.Runtime.Loader
{
    public class AssemblyLoadContext
    {
        private static readonly AssemblyLoadContext DefaultContext = new AssemblyLoadContext();

        private Func<AssemblyLoadContext, AssemblyName, Assembly> resolving;
        private Action<AssemblyLoadContext> unloading;

        protected AssemblyLoadContext()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => this.OnResolving(new AssemblyName(args.Name));
            AppDomain.CurrentDomain.DomainUnload += (sender, args) => this.unloading?.Invoke(this);
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => this.unloading?.Invoke(this);
        }

        public static AssemblyLoadContext Default => DefaultContext;

        /// <summary>
        /// Always Default, unlike .NET, which gives the context that loaded the assembly.
        /// </summary>
        public static AssemblyLoadContext GetLoadContext(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            return DefaultContext;
        }

        public event Func<AssemblyLoadContext, AssemblyName, Assembly> Resolving
        {
            add { this.resolving += value; }
            remove { this.resolving -= value; }
        }

        public event Action<AssemblyLoadContext> Unloading
        {
            add { this.unloading += value; }
            remove { this.unloading -= value; }
        }

        /// <summary>
        /// Relative paths load here; .NET throws for them.
        /// </summary>
        public Assembly LoadFromAssemblyPath(string assemblyPath) => Assembly.LoadFrom(assemblyPath);

        private Assembly OnResolving(AssemblyName name)
        {
            var handlers = this.resolving;
            if (handlers == null) return null;
            foreach (Func<AssemblyLoadContext, AssemblyName, Assembly> handler in handlers.GetInvocationList())
            {
                var assembly = handler(this, name);
                if (assembly != null) return assembly;
            }
            return null;
        }
    }
}
