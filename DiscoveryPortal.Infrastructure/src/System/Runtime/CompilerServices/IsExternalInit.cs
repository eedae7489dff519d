/*
 * Enables init accessors and records on frameworks without this type.
 */
namespace System.Runtime.CompilerServices
{
  internal class IsExternalInit
  {
    public IsExternalInit() { }
  }
}
