#pragma warning disable SA1300
namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that a type is embedded in the current assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
