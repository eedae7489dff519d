/*
 * Supplies the base assembly-info provider with the name of the assembly that contains this code.
 */
using System.Reflection;
using CallaRo.Core.Utility;

namespace CallaRo.Azure.Utility
{
    internal class AzureAssemblyInfoProvider : AssemblyInfoProvider
    {
        protected override AssemblyName GetAssemblyName()
        {
            return Assembly.GetExecutingAssembly().GetName();
        }
    }
}
