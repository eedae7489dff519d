/*
 * Module-level marker, at most one per module and not inherited, that records the ref safety rules
 * version given to its constructor.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int c)
        {
            this.Version = c;
        }
    }
}
