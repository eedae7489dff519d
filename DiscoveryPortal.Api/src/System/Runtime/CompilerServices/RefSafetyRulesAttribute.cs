/*
 * Module-level attribute, allowed once and not inherited, whose constructor records the integer it
 * is given in Version.
 */
using System;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false,
 Inherited = false)]
#pragma warning disable CA1852 // Seal internal types (or hide behind API)... we're overriding a shipped attribute.
internal sealed partial class RefSafetyRulesAttribute : Attribute
#pragma warning restore CA1852
{
  public RefSafetyRulesAttribute(int version)
  {
    this.Version = version;
  }
}
