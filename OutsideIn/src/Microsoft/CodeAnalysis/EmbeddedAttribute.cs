/*
 * Marker attribute with no members; it can be applied once to a class, struct, module, interface
 * or delegate, and derived types don't inherit it.
 */
using System;
using System.Runtime.CompilerServices;
namespace Microsoft.CodeAnalysis
{
    [CompilerGenerated]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Module | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {

        }
    }
}
