/*
 * Parameterless marker attribute declared locally in the Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : System.Attribute
{
  public EmbeddedAttribute()
  {
  }
}
