/*
 * Local definition of System.Runtime.CompilerServices.NullableContextAttribute. It may be applied
 * once to a class, struct, method, interface or delegate and is not inherited. Its constructor
 * stores the single byte it receives in Flag.
 */
using System;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Class |
                AttributeTargets.Struct |
                AttributeTargets.Method |
                AttributeTargets.Interface |
                AttributeTargets.Delegate,
    AllowMultiple = false,
    Inherited = false)]
#pragma warning disable CA1852 // Seal internal types (or hide behind API)... we're overriding a shipped attribute.
internal sealed partial class NullableContextAttribute : Attribute
#pragma warning restore CA1852
{
  public NullableContextAttribute(byte b)
  {
    Flag = b;
  }
}
