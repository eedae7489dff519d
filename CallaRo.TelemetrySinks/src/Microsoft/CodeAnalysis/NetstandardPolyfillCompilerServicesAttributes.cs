using System;

#if NETSTANDARD2_0
namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field |
	                AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property |
	                AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableAttribute : Attribute
	{
		public NullableAttribute(byte flag)
		{
			NullableFlags = new[] { flag };
		}

		public NullableAttribute(byte[] flags)
		{
			NullableFlags = flags;
		}
	}

	[AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Method | AttributeTargets.Class |
	                AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableContextAttribute : Attribute
	{
		public NullableContextAttribute(byte flag)
		{
			Flag = flag;
		}
	}
}

#endif
