#pragma warning disable IDE0130
namespace System.Diagnostics.CodeAnalysis;
#pragma warning restore IDE0130

/// <summary>Specifies that <see langword="null"/> is disallowed as an input even if the corresponding type allows it.</summary>
/// <remarks>
/// <para>
/// <see cref="DisallowNullAttribute"/> is an attribute that is the opposite of <see cref="AllowNullAttribute"/>. It modifies the annotation
/// in the declaration, and it may also be used on fields and properties.
/// </para>
/// </remarks>
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited = false)]
internal sealed class DisallowNullAttribute : Attribute
{
	/// <summary>Initializes the attribute.</summary>
	public DisallowNullAttribute() { }
}
