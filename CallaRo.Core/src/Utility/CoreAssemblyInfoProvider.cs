/*
 * Reports this core library's own name, because GetExecutingAssembly here resolves to the assembly
 * that contains this class.
 */
using System.Reflection;

namespace CallaRo.Core.Utility;

internal class CoreAssemblyInfoProvider : AssemblyInfoProvider
{
    protected override AssemblyName GetAssemblyName()
    {
        return Assembly.GetExecutingAssembly().GetName();
    }
}
