#pragma warning disable CS1591

namespace System.Runtime.CompilerServices
{

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Interface |
        AttributeTargets.Delegate |
        AttributeTargets.Method,
        AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            Flag = b;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// The single byte is wrapped in a one-element array, so NullableFlags has the same shape
        /// whichever constructor is used.
        /// </summary>
        public NullableAttribute(byte b)
        {
            NullableFlags = new byte[] { b };
        }

        /// <summary>
        /// The caller's array is assigned as is, not copied, so later changes to it show through
        /// NullableFlags.
        /// </summary>
        public NullableAttribute(byte[] b)
        {
            NullableFlags = b;
        }
    }

    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int b)
        {
            Version = b;
        }
    }
}

namespace Microsoft.CodeAnalysis
{

    /// <summary>
    /// Indicates that the specified symbol was synthesized by the compiler.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
