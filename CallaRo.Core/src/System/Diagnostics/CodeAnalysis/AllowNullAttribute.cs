#pragma warning disable IDE0130
namespace System.Diagnostics.CodeAnalysis;
#pragma warning restore IDE0130

/// <summary>Specifies that <see langword="null"/> is allowed as an input despite a parameter not accepting it.</summary>
/// <remarks>
/// <para>
/// <see cref="AllowNullAttribute"/> is equivalent to the C# <c>T?</c> annotation in a declaration, except it may also be used on fields and properties.
/// </para>
/// </remarks>
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited = false)]
internal sealed class AllowNullAttribute : Attribute
{
	/// <summary>Initializes the attribute.</summary>
	public AllowNullAttribute() { }
}
