/*
 * Local definition of System.Runtime.CompilerServices.NullableAttribute that keeps nullability
 * flags as a byte array. The single-byte constructor wraps its value in a one-element array. The
 * array constructor stores the caller's array as given.
 */
using System;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Class |
                AttributeTargets.Property |
                AttributeTargets.Field |
                AttributeTargets.Event |
                AttributeTargets.Parameter |
                AttributeTargets.ReturnValue |
                AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
#pragma warning disable CA1852 // Seal internal types (or hide behind API)... we're overriding a shipped attribute.
internal sealed partial class NullableAttribute : Attribute
#pragma warning restore CA1852
{
  public NullableAttribute(byte b)
  {
    NullableFlags = new byte[] { b };
  }

  public NullableAttribute(byte[] b)
  {
    NullableFlags = b;
  }
}
